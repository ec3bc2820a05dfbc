/*
 * Places an image in 3D inside a four-corner frame given in data coordinates; PlotImage3 is the
 * all-Real form built from corner vectors. It keeps the base's sync handling and layer and only
 * supplies the mapping to GL coordinates.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;
using System.Runtime.InteropServices;


namespace ObservatoryLib
{
    public class PlotImage3 : PlotImage3<Real, Real, Real>
    {
        /// <summary>
        /// Corners come in the order lower-left, lower-right, upper-right, upper-left and are
        /// converted with ToV3.
        /// </summary>
        public PlotImage3(IImageSource source, Vector3d lowerLeft, Vector3d lowerRight, Vector3d upperRight, Vector3d upperLeft, Guid? name = null)
            : base(source, new RectangleFrame<V3<Real, Real, Real>>(lowerLeft.ToV3(), lowerRight.ToV3(), upperRight.ToV3(), upperLeft.ToV3()), null, "plotimage3")
        {

        }
    }

    public class PlotImage3<TX, TY, TZ> : PlottableImage<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> where TX : IReal<TX>
                                                                                             where TY : IReal<TY>
                                                                                             where TZ : IReal<TZ>
    {
        public PlotImage3(IImageSource source, RectangleFrame<V3<TX, TY, TZ>> frame, Name name = null, string humanName = "plotimage3")
            : base(source, frame, name, humanName)
        {
        }

        protected override Vector3d ToGlCoords(V3<TX, TY, TZ> v)
        {
            // The three values go straight to the view's converter, without the camera-based
            // placement used by the 2D image.
            return _PlotSync.View.Converter.ToGlCoords(new Vector3d(v.X.Value, v.Y.Value, v.Z.Value));
        }
    }
}
