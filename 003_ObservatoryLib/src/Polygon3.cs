/*
 * Holds a planar 3D polygon and computes its area and triangulation in 2D. EquivalentPolygon2
 * builds an orthonormal frame in the polygon's plane from NormalVector and the first edge, and
 * measures every vertex relative to vertices[0]. Tesselate triangulates that 2D copy with Polygon,
 * then maps each triangle corner back to a 3D vertex through its index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public class Polygon3 : IPolygon<V3<Real, Real, Real>>
    {
        /// <summary>
        /// A new list made from the constructor's array.
        /// </summary>
        public List<Vector3d> vertices;
        public List<V3<Real, Real, Real>> Vertices => vertices.Select(i => new V3<Real, Real, Real>((Real)i.X, (Real)i.Y, (Real)i.Z)).ToList();


        public Polygon3(params Vector3d[] vertices)
        {
            this.vertices = vertices.ToList();
        }

        public List<Polygon3> Tesselate() => Tesselate(out _);

        /// <summary>
        /// Each 2D triangle corner is looked up by exact value in the index map, and that index
        /// picks the 3D vertex; inds returns the index triples. Dictionary.Add throws
        /// ArgumentException if two vertices project to the same 2D point.
        /// </summary>
        public List<Polygon3> Tesselate(out List<int[]> inds)
        {
            var polygon2 = EquivalentPolygon2();
            var indices = new Dictionary<Vector2d, int>();
            //map them to their indices
            for (int i = 0; i < polygon2.vertices.Count; i++)
            {
                indices.Add(polygon2.vertices[i], i);
            }

            var tris = polygon2.Tesselate();
            var triangles = new List<Polygon3>();
            inds = new List<int[]>();
            foreach (var triangle in tris)
            {
                var triInds = triangle.vertices.Select(i => indices[i]).ToArray();
                inds.Add(triInds);
                triangles.Add(new Polygon3(triInds.Select(i => vertices[i]).ToArray()));
            }
            return triangles;
        }

        /// <summary>
        /// Uses the unit first edge xy and, from vertices[2] onwards, the offset from vertices[0]
        /// whose dot product with xy has the smallest magnitude, then returns their cross product
        /// unitized. Needs at least three vertices.
        /// </summary>
        public Vector3d NormalVector()
        {
            var xy = (vertices[1] - vertices[0]).Unitize();
            var xz = (vertices[2] - vertices[0]).Unitize();

            for (int i = 3; i < vertices.Count; i++)
            {
                var v = vertices[i] - vertices[0];
                if (Math.Abs(v.Dot(xy)) < Math.Abs(xz.Dot(xy)))
                    xz = v;
            }
            return xz.Cross(xy).Unitize();
        }

        /// <summary>
        /// newx = normal x firstEdge and newy = newx x normal give two perpendicular unit axes in
        /// the plane, so distances and areas carry over unchanged; vertices[0] maps to (0,0).
        /// </summary>
        public Polygon EquivalentPolygon2()
        {
            var normal = NormalVector();
            var xE = vertices[1] - vertices[0];
            var newx = normal.Cross(xE).Unitize();
            var newy = newx.Cross(normal).Unitize();
            return new Polygon(vertices.Select(i => new Vector2d((i - vertices[0]).Dot(newx), (i - vertices[0]).Dot(newy))).ToList().ToArray());
        }

        List<IPolygon<V3<Real, Real, Real>>> IPolygon<V3<Real, Real, Real>>.Tesselate()
        {
            return new List<IPolygon<V3<Real, Real, Real>>>(Tesselate());
        }

        /// <summary>
        /// The 2D polygon is reoriented when it is built, so this area is not negative.
        /// </summary>
        public double Area() => EquivalentPolygon2().Area();
    }
}
