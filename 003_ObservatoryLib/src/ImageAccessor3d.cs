/*
 * Fixes all three axes to Real and adds overloads that take plain Vector3d points. Each point is
 * converted with ToV3 and then forwarded to the same framed-image or camera-facing set that the
 * generic base class uses. Items added here are therefore indistinguishable from items added
 * through the generic overloads.
 */
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    public class ImageAccessor3d : ImageAccessor3d<Real, Real, Real>
    {
        /// <summary>
        /// Primarily for internal use.  You should probably invoke Plot.Add() instead.
        /// </summary>
        public ImageAccessor3d(IPlotSyncBase sync) : base(sync) { }

        /// <summary>
        /// Goes through base.Add3d, while the Bitmap and IImageSource versions below call
        /// _PlotImages directly; both routes end in the same set.
        /// </summary>
        public PlotImage3<Real, Real, Real> Add3d(string filename, Vector3d lowerLeft, Vector3d lowerRight, Vector3d upperRight, Vector3d upperLeft)
        {
            V3<Real, Real, Real> ll = lowerLeft.ToV3();
            V3<Real, Real, Real> lr = lowerRight.ToV3();
            V3<Real, Real, Real> ur = upperRight.ToV3();
            V3<Real, Real, Real> ul = upperLeft.ToV3();
            return base.Add3d(filename, ll, lr, ur, ul);
        }

        public PlotImage3<Real, Real, Real> Add3d(Bitmap image, Vector3d lowerLeft, Vector3d lowerRight, Vector3d upperRight, Vector3d upperLeft)
        {
            V3<Real, Real, Real> ll = lowerLeft.ToV3();
            V3<Real, Real, Real> lr = lowerRight.ToV3();
            V3<Real, Real, Real> ur = upperRight.ToV3();
            V3<Real, Real, Real> ul = upperLeft.ToV3();
            return _PlotImages.Add(image, ll, lr, ur, ul);
        }

        public PlotImage3<Real, Real, Real> Add3d(IImageSource image, Vector3d lowerLeft, Vector3d lowerRight, Vector3d upperRight, Vector3d upperLeft)
        {
            V3<Real, Real, Real> ll = lowerLeft.ToV3();
            V3<Real, Real, Real> lr = lowerRight.ToV3();
            V3<Real, Real, Real> ur = upperRight.ToV3();
            V3<Real, Real, Real> ul = upperLeft.ToV3();
            return _PlotImages.Add(image, ll, lr, ur, ul);
        }

        /// <summary>
        /// Takes the non-generic PlotImage3 and stores it in the set of PlotImage3&lt;Real, Real,
        /// Real&gt;, using the same cast as the base class so the item is added as built.
        /// </summary>
        public void Add3d(PlotImage3 image)
        {
            ((PlotSyncItemSet<PlotImage3<Real, Real, Real>>)_PlotImages).Add(image);
        }

        public CameraFacingImage3<Real, Real, Real> AddFacingCamera(string filename, Vector3d xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            // The position is converted once, and sizeInPixels and alignment are passed on
            // unchanged.
            V3<Real, Real, Real> pos = xyz.ToV3();
            return _CameraImages.Add(filename, pos, sizeInPixels, alignment);
        }

        public CameraFacingImage3<Real, Real, Real> AddFacingCamera(Bitmap image, Vector3d xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            V3<Real, Real, Real> pos = xyz.ToV3();
            return _CameraImages.Add(image, pos, sizeInPixels, alignment);
        }

        public CameraFacingImage3<Real, Real, Real> AddFacingCamera(IImageSource image, Vector3d xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            V3<Real, Real, Real> pos = xyz.ToV3();
            return _CameraImages.Add(image, pos, sizeInPixels, alignment);
        }
        /// <summary>
        /// The new modifier hides the base method with the same signature; both forward to
        /// _CameraImages, so the result is the same whichever static type the call is made through.
        /// </summary>
        public new void AddFacingCamera(CameraFacingImage3<Real, Real, Real> image)
        {
            _CameraImages.Add(image);
        }
    }
}
