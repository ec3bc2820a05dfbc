/*
 * Offers a double-based front end to the generic Surface over Real coordinates, and rebuilds a
 * grid from scattered vertices. FromUnorderedVertices zips three coordinate arrays into vertices
 * and hands them to FromVertices. FromVertices derives sorted distinct X and Y axes, checks that
 * the points fill that grid exactly once, and places each Z and optional color at index xIndex +
 * yIndex * distinctXCount. The constructor forwards the base click events, converting their Real
 * vectors into Vector3d for the hiding events declared here.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class Surface : Surface<Real, Real, Real>
    {
        /// <summary>
        /// Hides the base event with new, so only subscribers reached through a Surface reference
        /// receive Vector3d values.
        /// </summary>
        public new event Action<Vector3d> VertexClicked;
        private void OnVertexClicked(V3<Real, Real, Real> v0)
        {
            var v = new Vector3d(v0.X.Value, v0.Y.Value, v0.Z.Value);
            VertexClicked?.Invoke(v);
        }

        public new event Action<Vector3d, Vector3d> GridLineClicked;
        private void OnGridLineClicked(V3<Real, Real, Real> v0, V3<Real, Real, Real> v1)
        {
            var v0d = new Vector3d(v0.X.Value, v0.Y.Value, v0.Z.Value);
            var v1d = new Vector3d(v1.X.Value, v1.Y.Value, v1.Z.Value);
            GridLineClicked?.Invoke(v0d, v1d);
        }

        public new event Action<Vector3d, Vector3d, Vector3d> SurfaceClicked;
        private void OnSurfaceClicked(V3<Real, Real, Real> v0, V3<Real, Real, Real> v1, V3<Real, Real, Real> v2)
        {
            var v0d = new Vector3d(v0.X.Value, v0.Y.Value, v0.Z.Value);
            var v1d = new Vector3d(v1.X.Value, v1.Y.Value, v1.Z.Value);
            var v2d = new Vector3d(v2.X.Value, v2.Y.Value, v2.Z.Value);
            SurfaceClicked?.Invoke(v0d, v1d, v2d);
        }

        public static Surface FromUnorderedVertices(double[] x, double[] y, double[] z,
            double[] colors = null, bool showVertices = true, bool showGrid = true, bool showSurface = false)
        {
            var count = x.Length;
            // Only equal lengths are accepted; the X length sets the vertex count.
            if (y.Length != count || z.Length != count)
            {
                throw new Exception("X, Y, and Z inputs must be the same length.");
            }

            var verts = new Vector3d[count];
            for (int i = 0; i < count; i++)
            {
                verts[i] = new Vector3d(x[i], y[i], z[i]);
            }

            return FromVertices(verts, colors, showVertices, showGrid, showSurface);
        }

        public static Surface FromVertices(Vector3d[] verts, double[] colors = null, bool showVertices = true, bool showGrid = true, bool showSurface = false)
        {
            //first get all the distinct x and y values
            var distX = verts.Select(i => i.X).Distinct().OrderBy(i => i).ToArray();
            // Distinctness uses exact double equality, so values must match exactly to share a row
            // or column.
            var distY = verts.Select(i => i.Y).Distinct().OrderBy(i => i).ToArray();
            var len = distX.Length * distY.Length;
            // Equal counts alone do not prove a full grid; duplicates are caught below.
            if (verts.Length != len)
            {
                throw new Exception("The source data does not form a complete grid. There are " + distX.Length + " distinct X values and " + distY.Length + " distinct Y values, yet there are " + verts.Length + " supplied values. Expected " + len);
            }

            var mapX = new Dictionary<double, int>();
            for (int i = 0; i < distX.Length; i++)
            {
                mapX.Add(distX[i], i);
            }
            var mapY = new Dictionary<double, int>();
            for (int i = 0; i < distY.Length; i++)
            {
                mapY.Add(distY[i], i);
            }

            var z = new double[len];
            // The colours, one per vertex, are reordered into grid order with z.
            var c = colors == null ? null : new double[len];
            var zSet = new HashSet<int>();
            for (int i = 0; i < verts.Length; i++)
            {
                var v = verts[i];
                var x = mapX[v.X];
                var y = mapY[v.Y];
                // Row-major by Y: vertices (1,10), (2,10), (1,20) and (2,20), in any order, give
                // distX [1,2] and distY [10,20], and (2,20) lands at 1 + 1*2 = 3.
                var zInd = x + (y * distX.Length);
                // With the right count, a repeated (X,Y) pair means some grid cell would be left
                // unset, so repeats throw.
                if (zSet.Contains(zInd))
                {
                    throw new Exception("Multiple points were supplied that correspond to the (X,Y) value of: (" + v.X + "," + v.Y + "). Cannot proceed.");
                }
                zSet.Add(zInd);
                z[zInd] = v.Z;
                // colors is indexed by input vertex, so it needs at least as many entries as
                // verts.
                if (c != null)
                    c[zInd] = colors[i];
            }
            return new Surface(distX, distY, z, c, showVertices, showGrid, showSurface);
        }

        public Surface(double[] uniqueX, double[] uniqueY, double[] z, double[] colors = null, bool showVertices = true, bool showGrid = true, bool showSurface = false) :
            base(uniqueX.ForObs(), uniqueY.ForObs(), z.ForObs(), colors.ToObsColors(), showVertices, showGrid, showSurface)
        {
            // Forwards each base click to the hiding events above after conversion.
            base.VertexClicked += OnVertexClicked;
            base.GridLineClicked += OnGridLineClicked;
            base.SurfaceClicked += OnSurfaceClicked;
        }
    }
}
