/*
 * Adapts the shared single-axis code to a 2D plot. It picks the edge of the visible volume that
 * the X or Y axis is drawn along. It reads and writes the axis coordinate in 3D vectors. It turns
 * 3D positions into 2D points by keeping the components on the camera's nearest right and up axes.
 */
using System;

namespace ObservatoryLib
{
    public class DynamicSingleAxis2<TX, TY> : DynamicSingleAxis<Point2<TX, TY>, V2<TX, TY>, D2>
        where TX : IReal<TX> where TY : IReal<TY>
    {
        private TypeFactory<TX, TY> _Factory = new TypeFactory<TX, TY>();

        public DynamicSingleAxis2(D2 axis)
            : base(axis)
        {
            _GetAxisMarks = s => _Factory.GetAxisMarks(axis, s);
        }

        protected override void ChooseCubeEdgesGL(CameraState camera, RectangularSolid volumeGl, out Vector3d lower, out Vector3d upper)
        {
            GetCubeEdgeForAxes2d(this.Axis, camera, volumeGl, out lower, out upper);
        }

        public static void GetCubeEdgeForAxes2d(D2 axis, CameraState camera, RectangularSolid corners, out Vector3d lower, out Vector3d upper)
        {
            // Three view directions are pushed toward the lower-left, lower-right and upper-left
            // of the camera frame. The corners lying furthest along each direction are the
            // candidate axis ends.
            Vector3d ld = (camera.Direction - camera.Right - camera.Up);
            Vector3d rd = (camera.Direction + camera.Right - camera.Up);
            Vector3d lu = (camera.Direction - camera.Right + camera.Up);

            Vector3d point_ld = PointFurthestAlongVector(corners, ld);
            Vector3d point_rd = PointFurthestAlongVector(corners, rd);
            Vector3d point_lu = PointFurthestAlongVector(corners, lu);
            
            // upper is the lower-right corner when the relevant camera axis is X, and the
            // upper-left corner otherwise. The relevant axis is the right axis for an X axis and
            // the up axis for a Y axis.
            D3 usedComponent = axis == D2.X ? DimHelpers.ToAxis(camera.NearestBasis.right) : DimHelpers.ToAxis(camera.NearestBasis.up); 
            upper = usedComponent == D3.X ? point_rd : point_lu;
            lower = point_ld;
            
            D3 sortComponent = axis == D2.X ? D3.X : D3.Y;
            // The swap makes lower the end with the smaller X (or Y) component, so the axis always
            // runs from low to high.
            if (lower.GetComponent(sortComponent) > upper.GetComponent(sortComponent))
            {
                Vector3d temp = lower;
                lower = upper;
                upper = temp;
            }
        }

        /// <summary>
        /// Returns the corner with the largest dot product against goodness. On a tie, the earlier
        /// corner is kept. A solid with no corners yields the zero vector.
        /// </summary>
        public static Vector3d PointFurthestAlongVector(RectangularSolid solid, Vector3d goodness)
        {
            Vector3d best = default(Vector3d);
            double dot_of_best = Double.MinValue;
            for (int i = 0; i < solid.CornersNamed.Length; i++) 
            {
                Vector3d v = solid.CornersNamed[i];
                double trial = goodness.Dot(v);
                if (trial > dot_of_best)
                {
                    best = v;
                    dot_of_best = trial;
                }
            }
            return best;
        }

        protected Vector2d RightUp(Vector3d v)
        {
            var basis = this._Sync.View.Camera.NearestBasis;
            return v.GetComponents(basis.RightAxis, basis.UpAxis);
        }

        /// <summary>
        /// D2.X maps to D3.X and D2.Y maps to D3.Y. Any other value throws.
        /// </summary>
        protected D3 EffectiveD3()
        {
            var basis = this._Sync.View.Camera.NearestBasis;
            switch (Axis)
            {
                case D2.X: return D3.X; 
                case D2.Y: return D3.Y;
                default: throw new Exception("impossible dsa. axis = " + Axis.ToString());  
            }
        }

        protected override double GetComponent(Vector3d v)
        {
            return v.GetComponent(EffectiveD3());
        }

        protected override Vector3d SetComponent(Vector3d v, double value)
        {
            return v.SetComponent(EffectiveD3(), value);
        }

        protected override Point2<TX, TY> MakePoint(Vector3d p, Drawing.Color c)
        {
            // The 3D position is flattened to its camera right and up components before it becomes
            // a 2D point.
            return new Point2<TX, TY>(this._Factory.GetV2(RightUp(p)),c);
        }
    }
}
