/*
 * Packs arrays of Polygon into a BytePack and back, and supplies Shift and the ray-crossing test
 * used by Polygon.Contains. Serialize stores each distinct vertex once, as an x,y pair, in a
 * single doubles package, then adds one int package of vertex indices per polygon; Deserialize
 * reads them back in that order. SegmentIsDirectlyRight uses a half-open rule, so a ray through a
 * vertex shared by two edges is counted once when the boundary crosses there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BytePackage;

namespace ObservatoryLib
{
    public static class PolygonExtensions
    {
        public static byte[] Serialize(this Polygon[] values)
        {
            // Maps each distinct vertex, by Vector2d equality, to its first position in vertices,
            // so shared corners are written once. Example: two triangles sharing an edge store 4
            // vertices (8 doubles) and two index arrays of 3.
            var dict = new Dictionary<Vector2d, int>();
            var vertices = new List<Vector2d>();
            var polygonIndices = new List<int>[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                var polygon = values[i];
                var polyIndices = new List<int>();
                foreach (var vertex in polygon.vertices)
                {
                    if (!dict.ContainsKey(vertex))
                    {
                        dict.Add(vertex, vertices.Count);
                        vertices.Add(vertex);
                    }
                    polyIndices.Add(dict[vertex]);
                }
                polygonIndices[i] = polyIndices;
            }
            var verts = new double[vertices.Count * 2];
            var q = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                verts[q++] = vertices[i].X;
                verts[q++] = vertices[i].Y;
            }

            var bytePack = new BytePack();
            bytePack.AddDoubles(verts);
            // Index arrays follow the doubles in polygon order, and Deserialize depends on this
            // layout.
            foreach (var array in polygonIndices)
            {
                bytePack.AddInts(array.ToArray());
            }
            return bytePack.Pack();
        }

        public static Polygon[] Deserialize(BytePack bytes)
        {
            var doubles = bytes.ReadDoubles();
            var vertices = new Vector2d[doubles.Length / 2];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = new Vector2d(doubles[2 * i], doubles[2 * i + 1]);
            }

            // Every package after the doubles package is an index array, one per polygon.
            var numPackages = bytes.NumPackages - 1;
            var polygonIndices = new List<int[]>();
            for (int i = 0; i < numPackages; i++)
            {
                polygonIndices.Add(bytes.ReadInts());
            }

            var polygons = new Polygon[numPackages];
            for (int i = 0; i < numPackages; i++)
            {
                var newPolygon = new List<Vector2d>();
                foreach (var index in polygonIndices[i])
                {
                    newPolygon.Add(vertices[index]);
                }

                // Goes through the Polygon constructor, so orientation is checked again and
                // Segments is rebuilt.
                polygons[i] = new Polygon(newPolygon);
            }
            return polygons;
        }

        /// <summary>
        /// Returns new polygons translated by location; the input list and its polygons are left as
        /// they were.
        /// </summary>
        public static List<Polygon> Shift(this List<Polygon> values, Vector2d location)
        {
            var clone = new List<Polygon>();
            foreach(var v in values)
            {
                clone.Add(new Polygon(v.vertices.Select(i => i + location).ToList()));
            }
            return clone;
        }

        //this function determines whether the segment r1-r2 crosses the horizontal ray going right from v.
        public static bool SegmentIsDirectlyRight(this Vector2d v, Vector2d r1, Vector2d r2)
        {
            // Edges wholly left of v, wholly above or below it, or horizontal never count.
            if (r1.X < v.X && r2.X < v.X)
                return false;
            if (r1.Y < v.Y && r2.Y < v.Y)
                return false;
            if (r1.Y > v.Y && r2.Y > v.Y)
                return false;
            if (r1.Y == r2.Y)
                return false;
            var maxVertexHeight = Math.Max(r1.Y, r2.Y);
            var minVertexHeight = Math.Min(r1.Y, r2.Y);
            // The upper endpoint of a non-horizontal edge is excluded and the lower one included.
            // At a shared vertex the ray is therefore counted once where the boundary crosses,
            // zero times at a peak and twice at a valley.
            if (v.Y == maxVertexHeight)
                return false;
            // v is at the height of the lower endpoint, so the edge counts only if that endpoint
            // lies right of v.
            if (v.Y == minVertexHeight)
                return (r1.Y < r2.Y ? r1.X : r2.X) > v.X;
            // Otherwise the crossing comes from intersecting the horizontal ray with the edge's
            // line, and both coordinates must pass IsOK. Example: v=(0,0), r1=(1,-1), r2=(1,1)
            // gives ip=(1,0), so the result is true.
            var dir1 = new Ray2(v, new Vector2d(1, 0));
            var dir2 = new Ray2(r1, (r2 - r1).Unitize());
            var ip = dir1.IntersectionPoint(dir2);
            if (ip.X.IsOK() && ip.Y.IsOK() && ip.X > v.X)
                return true;
            return false;
        }
    }
}
