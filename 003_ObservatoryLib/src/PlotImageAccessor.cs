/*
 * Turns images into plot items framed by four corner points, in 2D and in 3D. Each Add overload
 * first normalizes its input to an IImageSource, either by loading a file or by wrapping a Bitmap
 * in BitmapImage. It then builds a RectangleFrame, stores the item in the synchronized set through
 * base.Add, and returns it so callers can keep or remove it. When no corners are given, the frame
 * spans the image's pixel size, one data unit per pixel.
 */
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;


namespace ObservatoryLib
{
    public class PlotImageAccessor2<TX, TY> : PlotSyncItemSet<PlotImage2<TX, TY>> where TX : IReal<TX> where TY : IReal<TY>
    {
        public PlotImageAccessor2(IPlotSyncBase sync) : base(sync) { }
        public PlotImage2<TX, TY> Add(string filename)
        {
            // Loads the file and builds the default pixel-sized frame before the item joins the
            // set.
            var x = GetPlotImage2(BitmapImage.FromFile(filename));
            base.Add(x);
            return x;
        }

        public PlotImage2<TX, TY> Add(Bitmap image)
        {
            var x = GetPlotImage2(new BitmapImage(image, true));
            base.Add(x);
            return x;
        }

        public PlotImage2<TX, TY> Add(IImageSource image)
        {
            var x = GetPlotImage2(image);
            base.Add(x);
            return x;
        }

        public PlotImage2<TX, TY> Add(string filename, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            var x = GetPlotImage2(BitmapImage.FromFile(filename), lowerLeft, lowerRight, upperRight, upperLeft);
            base.Add(x);
            return x;
        }

        public PlotImage2<TX, TY> Add(Bitmap image, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            // The cast selects the IImageSource overload instead of recursing into this Bitmap
            // overload.
            return Add((IImageSource)new BitmapImage(image, true), lowerLeft, lowerRight, upperRight, upperLeft);
        }

        public PlotImage2<TX, TY> Add(IImageSource image, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            var x = GetPlotImage2(image, lowerLeft, lowerRight, upperRight, upperLeft);
            base.Add(x);
            return x;
        }

        /// <summary>
        /// Public and static, so it can build a default-framed item without adding it to any set.
        /// Corners are listed as lower-left (0, H), lower-right (W, H), upper-right (W, 0) and
        /// upper-left (0, 0). For example, a 640 by 480 image gets lower-left (0, 480) and
        /// upper-right (640, 0).
        /// </summary>
        public static PlotImage2<TX, TY> GetPlotImage2(IImageSource source)
        {
            var corners = new List<Vector2d>() { new Vector2d(0, source.Height), new Vector2d(source.Width, source.Height), new Vector2d(source.Width, 0), new Vector2d(0, 0) };
            var factory = new TypeFactory<TX, TY>();
            // The factory converts each Vector2d to a V2<TX, TY>, and the list keeps the same
            // lower-left, lower-right, upper-right, upper-left order used by the four-argument
            // frame below.
            var items = corners.Select(i => factory.GetV2(i)).ToList();
            return new PlotImage2<TX, TY>(source, new RectangleFrame<V2<TX, TY>>(items));
        }
        private PlotImage2<TX, TY> GetPlotImage2(IImageSource source, V2<TX, TY> lowerLeft, V2<TX, TY> lowerRight, V2<TX, TY> upperRight, V2<TX, TY> upperLeft)
        {
            return new PlotImage2<TX, TY>(source, new RectangleFrame<V2<TX, TY>>(lowerLeft, lowerRight, upperRight, upperLeft));
        }

    }

    public class PlotImageAccessor3<TX, TY, TZ> : PlotSyncItemSet<PlotImage3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public PlotImageAccessor3(IPlotSyncBase sync) : base(sync) { }
        public PlotImage3<TX, TY, TZ> Add(string filename)
        {
            // Casting to IImageSource routes both file and Bitmap input into the single overload
            // that computes default corners.
            return Add((IImageSource)BitmapImage.FromFile(filename));
        }

        public PlotImage3<TX, TY, TZ> Add(Bitmap image)
        {
            return Add((IImageSource)new BitmapImage(image, true));
        }
        public PlotImage3<TX, TY, TZ> Add(IImageSource image)
        {
            var factory = new TypeFactory<TX, TY, TZ>();
            // Wraps the factory conversion so each corner below reads as one short call.
            System.Func<Vector3d, V3<TX, TY, TZ>> GetV3 = (v) => { return factory.GetV3(v); };
            double w = image.Width;
            double h = image.Height;

            // The default frame matches the 2D one with z fixed at 0. For example, a 640 by 480
            // image gives corners (0, 480, 0), (640, 480, 0), (640, 0, 0) and (0, 0, 0).
            var item = GetPlotImage3(image, GetV3(new Vector3d(0, h, 0)), GetV3(new Vector3d(w, h, 0)), GetV3(new Vector3d(w, 0, 0)), GetV3(new Vector3d(0, 0, 0)));
            base.Add(item);
            return item;
        }

        public PlotImage3<TX, TY, TZ> Add(string filename, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            return Add((IImageSource)BitmapImage.FromFile(filename), lowerLeft, lowerRight, upperRight, upperLeft);
        }

        public PlotImage3<TX, TY, TZ> Add(Bitmap image, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            return Add((IImageSource)new BitmapImage(image, true), lowerLeft, lowerRight, upperRight, upperLeft);
        }

        public PlotImage3<TX, TY, TZ> Add(IImageSource image, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            var item = GetPlotImage3(image, lowerLeft, lowerRight, upperRight, upperLeft);
            base.Add(item);
            return item;
        }
        /// <summary>
        /// Private, unlike the static default builder in the 2D accessor; every 3D default frame is
        /// built inside Add.
        /// </summary>
        private PlotImage3<TX, TY, TZ> GetPlotImage3(IImageSource source, V3<TX, TY, TZ> lowerLeft, V3<TX, TY, TZ> lowerRight, V3<TX, TY, TZ> upperRight, V3<TX, TY, TZ> upperLeft)
        {
            return new PlotImage3<TX, TY, TZ>(source, new RectangleFrame<V3<TX, TY, TZ>>(lowerLeft, lowerRight, upperRight, upperLeft));
        }

    }
}
