/*
 * Gives a 3D plot one front for two kinds of image, kept in separate synchronized sets. One set
 * holds images framed by four corner points in data space; the other holds images anchored at a
 * single point that face the camera. Both sets are built in the constructor from the same sync
 * object. Add3d overloads forward to the framed set and AddFacingCamera overloads to the camera
 * set. Each RemoveImage overload looks only in the set that matches its argument type.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    public class ImageAccessor3d<TX, TY, TZ> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        protected PlotImageAccessor3<TX, TY, TZ> _PlotImages;
        protected CameraFacingImageAccessor3<TX, TY, TZ> _CameraImages;
        protected IObsLogger _Logger;
        /// <summary>
        /// Primarily for internal use.  You should probably invoke Plot.Add() instead.
        /// </summary>
        public ImageAccessor3d(IPlotSyncBase sync)
        {
            _Logger = sync.Logger;
            _PlotImages = new PlotImageAccessor3<TX, TY, TZ>(sync);
            _CameraImages = new CameraFacingImageAccessor3<TX, TY, TZ>(sync);
        }

        public List<PlotImage3<TX, TY, TZ>> ExistingPlotImages()
        {
            return _PlotImages.ExistingItems();
        }
        public List<CameraFacingImage3<TX, TY, TZ>> ExistingCameraFacingImages()
        {
            return _CameraImages.ExistingItems();
        }

        /// <summary>
        /// With no corners given, the framed set spans the image's pixel width and height, lying in
        /// the z = 0 plane.
        /// </summary>
        public PlotImage3<TX, TY, TZ> Add3d(string filename)
        {
            return _PlotImages.Add(filename);
        }
        public PlotImage3<TX, TY, TZ> Add3d(Bitmap image)
        {
            return _PlotImages.Add(image);
        }
        public PlotImage3<TX, TY, TZ> Add3d(IImageSource image)
        {
            return _PlotImages.Add(image);
        }
        /// <summary>
        /// Corners are passed through unchanged, in the order lower-left, lower-right, upper-right,
        /// upper-left.
        /// </summary>
        public PlotImage3<TX, TY, TZ> Add3d(string filename, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            return _PlotImages.Add(filename, lowerLeft, lowerRight, upperRight, upperLeft);
        }
        public PlotImage3<TX, TY, TZ> Add3d(Bitmap image, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            return _PlotImages.Add(image, lowerLeft, lowerRight, upperRight, upperLeft);
        }
        public PlotImage3<TX, TY, TZ> Add3d(IImageSource image, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            return _PlotImages.Add(image, lowerLeft, lowerRight, upperRight, upperLeft);
        }
        /// <summary>
        /// The cast sends an already-built item to the base set's Add, so it is stored as given and
        /// no new frame is made.
        /// </summary>
        public void Add3d(PlotImage3<TX, TY, TZ> image)
        {
            ((PlotSyncItemSet<PlotImage3<TX, TY, TZ>>)_PlotImages).Add(image);
        }

        /// <summary>
        /// A null sizeInPixels and the TopLeft default alignment are handed to the camera set
        /// unchanged.
        /// </summary>
        public CameraFacingImage3<TX, TY, TZ> AddFacingCamera(string filename, V3<TX, TY, TZ> xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(filename, xyz, sizeInPixels, alignment);
        }
        public CameraFacingImage3<TX, TY, TZ> AddFacingCamera(Bitmap image, V3<TX, TY, TZ> xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(image, xyz, sizeInPixels, alignment);
        }
        public CameraFacingImage3<TX, TY, TZ> AddFacingCamera(IImageSource image, V3<TX, TY, TZ> xyz, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return _CameraImages.Add(image, xyz, sizeInPixels, alignment);
        }
        /// <summary>
        /// Packs the three separate coordinates into one V3 point and reuses the IImageSource
        /// overload.
        /// </summary>
        public CameraFacingImage3<TX, TY, TZ> AddFacingCamera(IImageSource image, TX x, TY y, TZ z, Vector2d? sizeInPixels = null, Alignment alignment = Alignment.TopLeft)
        {
            return AddFacingCamera(image, new V3<TX, TY, TZ>(x, y, z), sizeInPixels, alignment);
        }
        public void AddFacingCamera(CameraFacingImage3<TX, TY, TZ> image)
        {
            _CameraImages.Add(image);
        }

        /// <summary>
        /// Returns the set's own Remove result; an item held in the other set is not searched for.
        /// </summary>
        public bool RemoveImage(PlotImage3<TX, TY, TZ> item) { return _PlotImages.Remove(item); }
        public bool RemoveImage(CameraFacingImage3<TX, TY, TZ> item) { return _CameraImages.Remove(item); }
    }
}
