/*
 * Adapts the shared single-axis code to a 3D plot. Among the volume edges parallel to the axis, it
 * chooses the one to draw the axis along by projecting the volume's corners to the screen. Axis
 * components and points map straight onto 3D vectors.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class DynamicSingleAxis3<TX, TY, TZ> : DynamicSingleAxis<Point3<TX, TY, TZ>, V3<TX, TY, TZ>, D3> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        private TypeFactory<TX, TY, TZ> _Factory = new TypeFactory<TX, TY, TZ>();

        public DynamicSingleAxis3(D3 axis)
            : base(axis)
        {
            _GetAxisMarks = s => _Factory.GetAxisMarks(axis, s);
        }

        protected override void ChooseCubeEdgesGL( CameraState camera, RectangularSolid volumeGl, out Vector3d lower, out Vector3d upper)
        {
            GetCubeEdgeToDrawAxis(this.Axis, camera, volumeGl, out lower, out upper);
        }

        public static void GetCubeEdgeToDrawAxis(D3 axis, CameraState camera, RectangularSolid visible, out Vector3d lower, out Vector3d upper)
        {
            LineElements line = FindCubeEdgeBasedOnViewingAngle(axis, camera, visible);
            // The ends are in the same space as the volume's corners. ChooseCubeEdgesGL passes a
            // GL-space volume.
            lower = visible.CornersNamed[line.P1];
            upper = visible.CornersNamed[line.P2];
        }

        /// <summary>
        /// Projects the corners to screen and takes their 2D convex hull. It keeps the edges
        /// parallel to the axis whose both ends lie on that hull, so the axis is drawn on the
        /// outline of the box.
        /// </summary>
        public static LineElements FindCubeEdgeBasedOnViewingAngle(D3 axis, CameraState camera, RectangularSolid corners)
        {
            Vector2d[] ps_ = corners.ScreenCorners(camera);
            Vector3d[] gls = corners.CornersNamed;

            // Find 2d convex hull indices: 
            List<int> hull_i = ObsMath.ConvexHull(ps_);

            // Find edge pairs which make up the 3d convex hull.
            List<LineElements> edgesAll = RectangularSolid.EdgePairs(axis);
            // Filter down to edge pairs on the hull
            List<LineElements> edges = edgesAll.Where(i => hull_i.Contains(i.P1) && hull_i.Contains(i.P2)).ToList();

            // Perspective views fall back to all parallel edges when none lies on the outline.
            // Orthographic views always consider all of them.
            if (edges.Count == 0 || camera.IsOrtho)
                edges = edgesAll;

            if (camera.IsOrtho)
            {
                // In orthographic views, the two edges whose screen midpoints have the smallest x
                // − y are compared, and the one whose first corner is nearer the camera is
                // returned. This needs at least two candidate edges.
                var edgesOriented = (from e in edges orderby (ps_[e.P1] + ps_[e.P2]).Dot(new Vector2d(1, -1)) select e).ToList();
                var lend = (gls[edgesOriented.First().P1] - camera.Position).Length;
                var rend = (gls[edgesOriented.Skip(1).First().P1] - camera.Position).Length;
                if (lend > rend)
                    return edgesOriented.Skip(1).First();
                return edgesOriented.First();
            }
            else
            {
                // Picks the edge whose endpoint sum has the largest y − x. Ends at (100, 500) and
                // (100, 300) sum to (200, 800), which scores 600.
                return edges.Maximize(i => (ps_[i.P1] + ps_[i.P2]).Dot(new Vector2d(-1, 1)));
            }
        }

        public static Vector3d LowerLeftExternalCorner(CameraState camera, RectangularSolid corners)
        {
            Vector2d[] ps_ = corners.ScreenCorners(camera);
            LineElements horizontal = FindCubeEdgeBasedOnViewingAngle(D3.X, camera, corners);
            // Returns the end of the X-parallel drawing edge that has the larger screen Y.
            if (ps_[horizontal.P1].Y > ps_[horizontal.P2].Y)
                return corners.CornersNamed[horizontal.P1];
            else
                return corners.CornersNamed[horizontal.P2];
        }

        protected override double GetComponent(Vector3d v)
        {
            return v.GetComponent(Axis);
        }

        protected override Vector3d SetComponent(Vector3d v, double value)
        {
            return v.SetComponent(Axis, value);
        }

        protected override Point3<TX, TY, TZ> MakePoint(Vector3d p, Drawing.Color c)
        {
            return new Point3<TX, TY, TZ>(_Factory.GetV3(p), c);
        }
    }
}
