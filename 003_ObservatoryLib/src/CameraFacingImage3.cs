/*
 * Specializes the camera-facing image for 3D points with axis types TX, TY and TZ; it adds nothing
 * to the base, so Layer keeps its default of 0 and no stencil follows the window size.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;


namespace ObservatoryLib
{
    public class CameraFacingImage3<TX, TY, TZ> : CameraFacingImage<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> where TX : IReal<TX>
                                                                                                         where TY : IReal<TY>
                                                                                                         where TZ : IReal<TZ>
    {
        public CameraFacingImage3(IImageSource source, V3<TX, TY, TZ> location, Vector2d sizeInPixels, AlignmentType alignX = AlignmentType.Low, AlignmentType alignY = AlignmentType.Low)
            : base(source, location, sizeInPixels, alignX, alignY)
        {
        }
    }
}
