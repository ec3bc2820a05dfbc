/*
 * Specializes the primitive drawing for 3D with axis types TX, TY and TZ, and Drawing3 fixes all
 * three to Real. Neither adds behavior, so Layer stays 0 and no stencil follows the window.
 */
using ObservatoryLib;
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    public class Drawing3<TX, TY, TZ> : Drawing<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public Drawing3(double pointSize = 8, double lineWidth = 2) : base(pointSize, lineWidth)
        {
            
        }
    }

    public class Drawing3 : Drawing3<Real, Real, Real>
    {
        public Drawing3(double pointSize = 8, double lineWidth = 2) : base(pointSize, lineWidth)
        {
            
        }
    }
}
