/*
 * Stores a 2D polygon as a counterclockwise vertex list with matching edge segments, and answers
 * geometric queries on it: area, centroid, point containment, ray hits, simplicity, convexity and
 * triangulation. The constructor fixes orientation before anything else, so every method that
 * reads vertices can rely on a non-negative shoelace area and on left turns meaning convex
 * corners. Tesselate drives the private helpers: it returns triangles as they are, fans convex
 * shapes, and otherwise finds an ear with IsAnEar, cuts it off with RemoveEar and recurses on the
 * smaller polygon. Contains relies on the SegmentIsDirectlyRight extension for its crossing test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public class Polygon : IPolygon<V2<Real, Real>>
    {
        /// <summary>
        /// Held by reference, not copied: the list passed to the constructor becomes this list, so
        /// reversing it there also reorders the caller's list.
        /// </summary>
        public List<Vector2d> vertices;
        /// <summary>
        /// Builds a new converted list on every read, so edits to the result do not reach vertices.
        /// </summary>
        public List<V2<Real, Real>> Vertices => vertices.Select(i => new V2<Real, Real>((Real)i.X, (Real)i.Y)).ToList();
        
        /// <summary>
        /// Edge i runs from vertex i to vertex i+1, and the last edge wraps back to vertex 0; it is
        /// filled once in the constructor and not rebuilt if vertices changes later.
        /// </summary>
        public LineSegment2[] Segments;

        public readonly int N;

        public Polygon(params Vector2d[] vertices) : this(vertices.ToList())
        {
        }

        public Polygon(List<Vector2d> vertices)
        {
            this.vertices = vertices;
            //if the vertices are clockwise then reverse them
            if (Area() < 0)
            {
                // List.Reverse works in place, and it runs before N and Segments are built, so
                // both follow the reordered list.
                this.vertices.Reverse();
            }
            N = vertices.Count;
            Segments = new LineSegment2[N];
            for (int i = 0; i < N; i++)
            {
                Segments[i] = new LineSegment2(vertices[i], vertices[IndexRight(i)]);
            }
        }

        /// <summary>
        /// The corner order min, (min.X,max.Y), max, (max.X,min.Y) is clockwise when min is
        /// below-left of max; for (0,0) and (1,1), Area() gives -1, so the main constructor
        /// reverses it.
        /// </summary>
        public Polygon(Vector2d min, Vector2d max) : this(new Vector2d[] { min, new Vector2d(min.X, max.Y), max, new Vector2d(max.X, min.Y) })
        {

        }

        /// <summary>
        /// Even-odd test: counts the edges crossed by a horizontal ray going right from point, and
        /// an odd count means inside. Example: in the unit square, (0.5,0.5) is crossed only by
        /// edge (1,0)-(1,1), so the count is 1 and the answer is true. A NaN coordinate always
        /// answers false.
        /// </summary>
        public bool Contains(Vector2d point)
        {
            if (double.IsNaN(point.X) || double.IsNaN(point.Y))
                return false;

            int count = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                if (point.SegmentIsDirectlyRight(vertices[i], vertices[IndexRight(i)]))
                {
                    count++;
                }
            }
            return count % 2 == 1;
        }

        /// <summary>
        /// Keeps the hit nearest to ray.Origin by comparing squared distances, so no square root is
        /// taken; returns null when no segment reports a hit. On equal distances the earlier
        /// segment wins, because the test is strict.
        /// </summary>
        public Vector2d? FirstIntersection(Ray2 ray)
        {
            Vector2d? shortestIntPoint = null;
            double distance = double.MaxValue;
            foreach (var segment in Segments)
            {
                var dist = segment.IntersectionPoint(ray);
                if (dist != null)
                {
                    var len = (dist.Value - ray.Origin).LengthSquared;
                    if (len < distance)
                    {
                        distance = len;
                        shortestIntPoint = dist;
                    }
                }
            }
            return shortestIntPoint;
        }

        /// <summary>
        /// Tests every pair of non-adjacent edges for a crossing: edges u1-u2 and v1-v2 cross when
        /// v1 and v2 fall on different sides of u's line and u1 and u2 fall on different sides of
        /// v's line. Starting vi at ui+1 checks each pair once.
        /// </summary>
        public bool IsSimple()
        {

            for (int ui = 0; ui < vertices.Count; ui++)
            {
                var u1 = vertices[ui];
                var u2 = vertices[(ui + 1) % vertices.Count];
                for (int vi = ui + 1; vi < vertices.Count; vi++)
                {
                    // Skips edges that share a vertex with edge ui; IndexRight(vi) == ui catches
                    // the wrap-around pair formed by the last edge and edge 0.
                    if (IndexLeft(vi) == ui || IndexRight(vi) == ui)
                        continue;
                    var v1 = vertices[vi];
                    var v2 = vertices[(vi + 1) % vertices.Count];

                    var sv1 = Sign(v1, u1, u2);
                    var sv2 = Sign(v2, u1, u2);

                    var su1 = Sign(u1, v1, v2);
                    var su2 = Sign(u2, v1, v2);
                    // A sign of 0 (a collinear endpoint) differs from both +1 and -1, so an
                    // endpoint touching the other edge's line can also satisfy this test.
                    if (((sv1 != sv2) && (su1 != su2)))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gives the turn direction of the path v0 to v1 to v2: +1 for a left turn, -1 for a right
        /// turn, 0 when collinear. Example: (0,0),(1,0),(1,1) gives v=(1,0), r=(0,1), perpendicular
        /// (0,1), dot 1, so +1.
        /// </summary>
        public static int Sign(Vector2d v0, Vector2d v1, Vector2d v2)
        {
            var v = v1 - v0;
            var r = v2 - v1;
            return Math.Sign(new Vector2d(-v.Y, v.X).Dot(r));
        }

        /// <summary>
        /// Same edge pairs as Segments, but read from the current vertices and returned as tuples.
        /// </summary>
        public List<Tuple<Vector2d, Vector2d>> GetSegments()
        {
            var ret = new List<Tuple<Vector2d, Vector2d>>();
            for (int i = 0; i < vertices.Count; i++)
            {
                ret.Add(Tuple.Create(vertices[i], vertices[(i + 1) % vertices.Count]));
            }
            return ret;
        }

        /// <summary>
        /// Positive for counterclockwise order. Example: (0,0),(1,0),(1,1),(0,1) gives the terms 0,
        /// 1, 1, 0, so the result is 2 * 0.5 = 1.
        /// </summary>
        public double Area()
        {
            var Area = 0.0;
            //https://en.wikipedia.org/wiki/Shoelace_formula
            for (int i = 0; i < vertices.Count; i++)
            {
                var p0 = vertices[i];
                var p1 = vertices[(i + 1) % vertices.Count];
                Area += p0.X * p1.Y - p0.Y * p1.X;
            }
            return Area * 0.5;
        }

        /// <summary>
        /// Area-weighted centroid: each edge's cross term aij weights the sum of its endpoints, and
        /// the total is divided by 6 times the signed area. A zero-area polygon divides by zero and
        /// yields infinite or NaN coordinates.
        /// </summary>
        public Vector2d Centroid()
        {
            //https://en.wikipedia.org/wiki/Centroid
            var a = 1.0 / (6 * Area());
            double cx = 0, cy = 0;
            for (int i = 0; i < vertices.Count; i++)
            {
                var p0 = vertices[i];
                var p1 = vertices[(i + 1) % vertices.Count];
                var aij = p0.X * p1.Y - p1.X * p0.Y;
                cx += (p0.X + p1.X) * aij;
                cy += (p0.Y + p1.Y) * aij;
            }

            return a * new Vector2d(cx, cy);
        }

        /// <summary>
        /// Cutting one ear per step from n vertices gives n-2 triangles when every step finds an
        /// ear.
        /// </summary>
        public List<Polygon> Tesselate()
        {
            if (vertices.Count == 3)
                return this.Lone();
            if (IsConvex())
            {
                var triangles = new List<Polygon>();
                // Fan from vertex 0: a convex pentagon gives (0,1,2), (0,2,3), (0,3,4).
                for (int i = 1; i < vertices.Count - 1; i++)
                {
                    triangles.Add(new Polygon(vertices[0], vertices[i], vertices[i + 1]));
                }
                return triangles;
            }

            int e = 0;
            while (!IsAnEar(e))
            {
                e++;
                // No vertex passed IsAnEar, so the message is written and an empty list is
                // returned; outer recursion levels still prepend the ears they already removed, so
                // the caller gets only those triangles.
                if (e == vertices.Count)
                {
                    OConsole.WriteLine("COULD NOT TESSELATE POLYGON!");
                    return new List<Polygon>();
                }
            }

            var remainingGon = RemoveEar(e, out var removed);
            return removed.Lone().Concat(remainingGon.Tesselate()).ToList();
        }

        /// <summary>
        /// Returns the polygon without vertex i and hands back the triangle (left, i, right)
        /// through removed; both go through the constructor, which may reorder them to
        /// counterclockwise.
        /// </summary>
        private Polygon RemoveEar(int i, out Polygon removed)
        {
            var left = vertices[IndexLeft(i)];
            var right = vertices[IndexRight(i)];
            removed = new Polygon(left, vertices[i], right);
            var newVertices = new List<Vector2d>(vertices.Count - 1);
            for (int j = 0; j < vertices.Count; j++)
            {
                if (j != i)
                    newVertices.Add(vertices[j]);
            }
            return new Polygon(newVertices);
        }

        //https://en.wikipedia.org/wiki/Convex_polygon
        public bool IsConvex()
        {
            // Every edge is tested against the normal of the edge before it, the first edge
            // (at i == Count) against the last.
            var v = vertices[1] - vertices[0];
            // Every corner must turn left or go straight, meaning the dot product of the next edge
            // with the previous edge's left normal is at least 0; a straight corner passes. This
            // depends on the constructor's counterclockwise order.
            for (int i = 1; i <= vertices.Count; i++)
            {
                var u = vertices[(i + 1) % vertices.Count] - vertices[i % vertices.Count];
                var norm = new Vector2d(-v.Y, v.X);
                if (u.Dot(norm) < 0)
                    return false;
                v = u;
            }
            return true;
        }

        /// <summary>
        /// Vertex i is an ear when its corner is convex and no other vertex lies inside the
        /// triangle it forms with its neighbours, as judged by Contains. A NaN dot also fails,
        /// because the test is written as !(dot &gt;= 0).
        /// </summary>
        private bool IsAnEar(int i)
        {
            var a = vertices[IndexLeft(i)];
            var b = vertices[IndexRight(i)];
            var v = vertices[i] - a;
            var u = b - vertices[i];
            var normal = new Vector2d(-v.Y, v.X);
            var dot = u.Dot(normal);
            if (!(dot >= 0))
                return false;

            var triangle = new Polygon(a, vertices[i], b);
            for (int j = 0; j < vertices.Count; j++)
            {
                if (j != i && j != IndexLeft(i) && j != IndexRight(i))
                {
                    if (triangle.Contains(vertices[j]))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Previous index with wrap-around: 0 maps to Count-1.
        /// </summary>
        private int IndexLeft(int i)
        {
            if (i == 0)
                return vertices.Count - 1;
            else
                return i - 1;
        }

        /// <summary>
        /// Next index with wrap-around: Count-1 maps to 0.
        /// </summary>
        private int IndexRight(int i)
        {
            return (i + 1) % vertices.Count;
        }

        /// <summary>
        /// Explicit interface member: returns the same triangles, upcast to the interface type.
        /// </summary>
        List<IPolygon<V2<Real, Real>>> IPolygon<V2<Real, Real>>.Tesselate()
        {
            return new List<IPolygon<V2<Real, Real>>>(Tesselate());
        }
    }
}
