/*
 * Places bitmap images in a plot in two ways: stretched onto four given corner points, or as
 * camera-facing images anchored at one position. Each request is forwarded to a synchronised item
 * set. The generic ImageAccessor2d holds one PlotImageAccessor2 and one
 * CameraFacingImageAccessor2, both built on the same IPlotSyncBase, and routes every add, list and
 * remove call to one of them. In the camera-facing accessors, the filename and bitmap overloads
 * wrap their input in a BitmapImage and call Add again with it. ImageAccessor2d without type
 * arguments fixes both axes to Real and converts Vector2d arguments with ToV2 before forwarding.
 */
using ObservatoryLib.Drawing;
using System.Collections.Generic;

namespace ObservatoryLib
{
    /// <summary>
    /// Holds camera-facing images anchored at a two-axis position. Each created item is registered
    /// with the inherited set, which is tied to the sync object given to the constructor.
    /// </summary>
    public class CameraFacingImageAccessor2<TX, TY> : PlotSyncItemSet<CameraFacingImage2<TX, TY>> where TX : IReal<TX> where TY : IReal<TY>
    {
        public CameraFacingImageAccessor2(IPlotSyncBase sync) : base(sync) { }
        public CameraFacingImage2<TX, TY> Add(string filename, V2<TX, TY> xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            // The file is loaded before any item exists, so if loading throws, nothing is added to
            // the set.
            return Add(BitmapImage.FromFile(filename), xy, sizeInPixels, alignment);
        }
        public CameraFacingImage2<TX, TY> Add(ObservatoryLib.Drawing.Bitmap image, V2<TX, TY> xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            // The bitmap is wrapped in a BitmapImage with a true flag whose meaning lives in
            // BitmapImage, and the wrapper is passed on as the item's source.
            return Add(new BitmapImage(image, true), xy, sizeInPixels, alignment);
        }
        public CameraFacingImage2<TX, TY> Add(IImageSource source, V2<TX, TY> xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            // A missing size falls back to the source's own pixel dimensions, so a 64 by 32 source
            // added with no size gets (64, 32). An explicit size is used exactly as given.
            sizeInPixels ??= new Vector2d(source.Width, source.Height);
            // The alignment is reduced to its X() and Y() values, and the constructor receives
            // those two values rather than the Alignment itself.
            var toAdd = new CameraFacingImage2<TX, TY>(source, xy, sizeInPixels.Value, alignment.X(), alignment.Y());
            // The inherited Add is what puts the image into the synchronised set. Returning the
            // same instance lets the caller pass it to a later remove.
            Add(toAdd);
            return toAdd;
        }
    }
    /// <summary>
    /// Same scheme as the two-axis accessor, but the anchor is a three-axis position. The size is
    /// still a Vector2d that defaults to the source's width and height.
    /// </summary>
    public class CameraFacingImageAccessor3<TX, TY, TZ> : PlotSyncItemSet<CameraFacingImage3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public CameraFacingImageAccessor3(IPlotSyncBase sync) : base(sync) { }
        public CameraFacingImage3<TX, TY, TZ> Add(string filename, V3<TX, TY, TZ> xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return Add(BitmapImage.FromFile(filename), xyz, sizeInPixels, alignment);
        }
        public CameraFacingImage3<TX, TY, TZ> Add(ObservatoryLib.Drawing.Bitmap image, V3<TX, TY, TZ> xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return Add(new BitmapImage(image, true), xyz, sizeInPixels, alignment);
        }
        public CameraFacingImage3<TX, TY, TZ> Add(IImageSource source, V3<TX, TY, TZ> xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            sizeInPixels ??= new Vector2d(source.Width, source.Height);
            var toAdd = new CameraFacingImage3<TX, TY, TZ>(source, xyz, sizeInPixels.Value, alignment.X(), alignment.Y());
            Add(toAdd);
            return toAdd;
        }
    }
    /// <summary>
    /// Fixes both axes to Real so callers can pass plain Vector2d values. Each overload converts
    /// them with ToV2 and forwards them to the generic base or straight to its sets.
    /// </summary>
    public class ImageAccessor2d : ImageAccessor2d<Real, Real>
    {
        public ImageAccessor2d(IPlotSyncBase sync) : base(sync) { }
        public PlotImage2<Real,Real> Add2d(string filename, Vector2d lowerLeft, Vector2d lowerRight, Vector2d upperRight, Vector2d upperLeft)
        {
            // Goes through the generic base's filename overload, which hands the file name itself
            // to the plot-image set.
            return base.Add2d(filename, lowerLeft.ToV2(), lowerRight.ToV2(), upperRight.ToV2(), upperLeft.ToV2());
        }
        public PlotImage2<Real, Real> Add2d(ObservatoryLib.Drawing.Bitmap image, Vector2d lowerLeft, Vector2d lowerRight, Vector2d upperRight, Vector2d upperLeft)
        {
            return _PlotImages.Add(image, lowerLeft.ToV2(), lowerRight.ToV2(), upperRight.ToV2(), upperLeft.ToV2());
        }
        public PlotImage2<Real, Real> Add2d(IImageSource image, Vector2d lowerLeft, Vector2d lowerRight, Vector2d upperRight, Vector2d upperLeft)
        {
            return _PlotImages.Add(image, lowerLeft.ToV2(), lowerRight.ToV2(), upperRight.ToV2(), upperLeft.ToV2());
        }
        public PlotImage2<Real, Real> Add2d(string filename, Vector2d position, Alignment alignment = Alignment.TopLeft)
        {
            return Add2d(BitmapImage.FromFile(filename), position, alignment);
        }
        public PlotImage2<Real, Real> Add2d(ObservatoryLib.Drawing.Bitmap image, Vector2d position, Alignment alignment = Alignment.TopLeft)
        {
            return Add2d(new BitmapImage(image, true), position, alignment);
        }
        public PlotImage2<Real, Real> Add2d(IImageSource image, Vector2d position, Alignment alignment = Alignment.TopLeft)
        {
            double width = image.Width;
            double height = image.Height;
            // The image is sized by its pixel count in plot units and shifted by the alignment.
            // For a 100 by 50 image at (10, 20) where both shifts return zero, translation is (10,
            // -30). That gives corners (10, -30), (110, -30), (110, 20) and (10, 20), so the
            // position becomes the upper-left corner.
            var translation = position + new Vector2d(alignment.XShift(width), -height - alignment.YShift(height));
            // Corners are passed as lower-left, lower-right, upper-right, upper-left, matching the
            // parameter order of the four-corner overload.
            return Add2d(image, new Vector2d(0, 0) + translation, new Vector2d(width, 0) + translation, new Vector2d(width, height) + translation, new Vector2d(0, height) + translation);
        }
        /// <summary>
        /// Takes the non-generic PlotImage2 type and passes it straight to the plot-image set.
        /// </summary>
        public void Add2d(PlotImage2 image)
        {
            _PlotImages.Add(image);
        }
        public CameraFacingImage2<Real, Real> AddFacingCamera(string filename, Vector2d xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(filename, xy.ToV2(), sizeInPixels, alignment);
        }
        public CameraFacingImage2<Real, Real> AddFacingCamera(ObservatoryLib.Drawing.Bitmap image, Vector2d xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(image, xy.ToV2(), sizeInPixels, alignment);
        }
        public CameraFacingImage2<Real, Real> AddFacingCamera(IImageSource image, Vector2d xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(image, xy.ToV2(), sizeInPixels, alignment);
        }
        public void AddFacingCamera(CameraFacingImage2<Real, Real> image)
        {
            _CameraImages.Add(image);
        }
    }
    public class ImageAccessor2d<TX, TY> where TX : IReal<TX> where TY : IReal<TY>
    {
        /// <summary>
        /// Set for images placed by four corners, or by the set's own default when no corners are
        /// given.
        /// </summary>
        protected PlotImageAccessor2<TX, TY> _PlotImages;
        /// <summary>
        /// Set for images anchored at a single position, kept apart from the corner-placed ones.
        /// </summary>
        protected CameraFacingImageAccessor2<TX, TY> _CameraImages;
        protected IObsLogger _Logger;
        /// <summary>
        /// Both sets are created from the same sync object, and the logger is read from that object
        /// once here.
        /// </summary>
        public ImageAccessor2d(IPlotSyncBase sync)
        {
            _Logger = sync.Logger;
            _PlotImages = new PlotImageAccessor2<TX, TY>(sync);
            _CameraImages = new CameraFacingImageAccessor2<TX, TY>(sync);
        }
        /// <summary>
        /// Returns whatever the plot-image set's ExistingItems yields. Camera-facing images are
        /// listed separately.
        /// </summary>
        public List<PlotImage2<TX, TY>> ExistingPlotImages()
        {
            return _PlotImages.ExistingItems();
        }
        public List<CameraFacingImage2<TX, TY>> ExistingCameraFacingImages()
        {
            return _CameraImages.ExistingItems();
        }
        /// <summary>
        /// With no corners given, placement is left entirely to PlotImageAccessor2.
        /// </summary>
        public PlotImage2<TX, TY> Add2d(string filename)
        {
            return _PlotImages.Add(filename);
        }
        public PlotImage2<TX, TY> Add2d(ObservatoryLib.Drawing.Bitmap image)
        {
            return _PlotImages.Add(image);
        }
        public PlotImage2<TX, TY> Add2d(IImageSource image)
        {
            return _PlotImages.Add(image);
        }
        public PlotImage2<TX, TY> Add2d(string filename, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            return _PlotImages.Add(filename, lowerLeft, lowerRight, upperRight, upperLeft);
        }
        public PlotImage2<TX, TY> Add2d(ObservatoryLib.Drawing.Bitmap image, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            return _PlotImages.Add(image, lowerLeft, lowerRight, upperRight, upperLeft);
        }
        public PlotImage2<TX, TY> Add2d(IImageSource image, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            return _PlotImages.Add(image, lowerLeft, lowerRight, upperRight, upperLeft);
        }
        public void Add2d(PlotImage2<TX, TY> image)
        {
            _PlotImages.Add(image);
        }
        public CameraFacingImage2<TX, TY> AddFacingCamera(string filename, V2<TX, TY> xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(filename, xy, sizeInPixels, alignment);
        }
        public CameraFacingImage2<TX, TY> AddFacingCamera(ObservatoryLib.Drawing.Bitmap image, V2<TX, TY> xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(image, xy, sizeInPixels, alignment);
        }
        public CameraFacingImage2<TX, TY> AddFacingCamera(IImageSource image, V2<TX, TY> xy, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(image, xy, sizeInPixels, alignment);
        }
        /// <summary>
        /// Packs separate axis values into a V2 and reuses the V2 overload.
        /// </summary>
        public CameraFacingImage2<TX, TY> AddFacingCamera(IImageSource image, TX x, TY y, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return AddFacingCamera(image, new V2<TX, TY>(x,y), sizeInPixels, alignment);
        }
        /// <summary>
        /// The result is the plot-image set's Remove result. The overload is chosen by the item's
        /// static type, so only the matching set is asked.
        /// </summary>
        public bool RemoveImage(PlotImage2<TX, TY> item)
        {
            return _PlotImages.Remove(item);
        }
        public bool RemoveImage(CameraFacingImage2<TX, TY> item)
        {
            return _CameraImages.Remove(item);
        }
    }
}
