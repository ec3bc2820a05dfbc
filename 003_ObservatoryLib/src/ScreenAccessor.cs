/*
 * Places text and images on a screen platform in literal pixels, as fractions of the window, or as
 * a fraction plus a pixel offset. Text helpers build a ScreenString, and image helpers turn a
 * filename or Bitmap into an image source wrapped in a ScreenImage. All placement is handed to the
 * stage held since construction. Each Add helper returns the created item so it can later be
 * passed to Remove.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Responsible for adding items to the screen platform.  Accessor object
    /// helps give the user-facing API a simplified form.
    /// </summary>
    public class ScreenAccessor
    {
        /// <summary>
        /// The platform that every call here writes to; it is stored as given without a null check.
        /// </summary>
        private ScreenPlatform _Stage;
        public ScreenAccessor(ScreenPlatform stage)
        {
            _Stage = stage;
        }
        public void Remove(ScreenBase item)
        {
            _Stage.RemoveChild(item);
        }

        public void PlaceChild(ScreenBase child, Placement p, int layerOffset = 0, Stencil? stencil = null, bool enableDragging = true)
        {
            _Stage.PlaceChild(child, p, layerOffset, stencil, enableDragging);
        }

        /// <param name="pixelOffset">Maybe you're 50% of the way across the screen, then you'll be based at 50% of the screen width,
        /// and then you offset by pixelOffset from that point.  Perhaps you're 75% across a screen that is 200 pixels wide,
        /// that is 150 pixels, and your pixelOffset is (25, 25), you'll wind up at 175px.</param>
        /// <param name="frac">Placement relative to allocated size of the window</param>
        public void PlaceWithOffset(ScreenBase child, Vector2d frac, Vector2d pixelOffset, Vector2d? expandTo = null, AlignmentType x = AlignmentType.Low, AlignmentType y = AlignmentType.Low, int layerOffset = 0, bool enableDragging = true)
        {
            // A null expandTo becomes a zero size. Following the parameter notes, frac 0.75 on a
            // 200-pixel width gives 150, and an x offset of 25 moves that to 175.
            var placement = new Placement(frac, expandTo == null ? new Vector2d(0, 0) : expandTo.Value, pixelOffset, x, y);
            _Stage.PlaceChild(child, placement, layerOffset, null, enableDragging);
        }

        public void PlaceFractional(ScreenBase child, Vector2d frac, Vector2d? expandTo = null, AlignmentType x = AlignmentType.Low, AlignmentType y = AlignmentType.Low, int layerOffset = 0)
        {
            // No dragging parameter is offered here, so dragging is always enabled for fractional
            // placement.
            _Stage.PlaceChildFractional(child, frac, expandTo, x, y, layerOffset, true);
        }

        /// <param name="pix">Literal pixels.</param>
        public void PlaceLiteral(ScreenBase child, Vector2d pix, AlignmentType x = AlignmentType.Low, AlignmentType y = AlignmentType.Low, int layerOffset = 0, bool enableDragging = true)
        {
            _Stage.PlaceChildLiteral(child, pix, x, y, layerOffset, enableDragging);
        }

        public ScreenString AddTextLiteral(string text, int pixelX, int pixelY, Alignment alignment = Alignment.TopLeft, double fontSize = 16, Color? foreColor = null, Color? backColor = null, int layerOffset = 0, bool enableDragging = true)
        {
            var ss = new ScreenString(text, fontSize, false, foreColor, backColor);
            // The single Alignment value is split into separate horizontal and vertical components
            // for the placement.
            _Stage.PlaceChild(ss, Placement.Literal(new Vector2d(pixelX, pixelY), alignment.X(), alignment.Y()), layerOffset, null, enableDragging);
            return ss;
        }
        public ScreenString AddTextWithOffset(string text, double xFraction, double yFraction, double xPixelOffset, double yPixelOffset, Alignment alignment = Alignment.CenterCenter, double fontSize = 16, Color? foreColor = null, Color? backColor = null, int layerOffset = 0, bool enableDragging = true)
        {
            var ss = new ScreenString(text, fontSize, false, foreColor, backColor);
            // expandTo is left out, so the text gets a zero expansion size.
            PlaceWithOffset(ss, new Vector2d(xFraction, yFraction), new Vector2d(xPixelOffset, yPixelOffset), x: alignment.X(), y: alignment.Y(), layerOffset: layerOffset, enableDragging: enableDragging);
            return ss;
        }
        public ScreenString AddTextFractional(string text, double xFraction, double yFraction, Alignment alignment = Alignment.CenterCenter, double fontSize = 16, Color? foreColor = null, Color? backColor = null, int layerOffset = 0, bool enableDragging = true)
        {
            var ss = new ScreenString(text, fontSize, false, foreColor, backColor);
            // Passes a null size, so the text keeps its own measured extent rather than a
            // fractional one.
            _Stage.PlaceChildFractional(ss, new Vector2d(xFraction, yFraction), null, alignment.X(), alignment.Y(), layerOffset, enableDragging);
            return ss;
        }

        public ScreenString AddTitle(string text, double fontSize = 20, double yMargin = 0.05, Color? foreColor = null, Color? backColor = null, int layerOffset = 0, bool enableDragging = true)
        {
            // Centers the title horizontally at 0.5 and places it yMargin of the height down,
            // aligned by its top center. With the default 0.05 margin on a 600-pixel-high window,
            // that is 30 pixels.
            return AddTextFractional(text, 0.5, yMargin, Alignment.TopCenter, fontSize, foreColor, backColor, layerOffset, enableDragging);
        }

        public ScreenImage AddImageLiteral(string filename, int x = 0, int y = 0, Alignment alignment = Alignment.TopLeft)
        {
            // The loaded bitmap is then wrapped in a BitmapImage by the next overload.
            var bitmap = Bitmap.FromFile(filename);
            return AddImageLiteral(bitmap, x, y, alignment);
        }
        public ScreenImage AddImageLiteral(Bitmap image, int x = 0, int y = 0, Alignment alignment = Alignment.TopLeft)
        {
            var source = new BitmapImage(image, true);
            // The cast selects the ImageSource overload rather than calling this Bitmap overload
            // again.
            return AddImageLiteral((ImageSource)source, x, y, alignment);
        }

        public ScreenImage AddImageLiteral(ImageSource image, int x = 0, int y = 0, Alignment alignment = Alignment.TopLeft)
        {
            var si = new ScreenImage(image);
            AddImageLiteral(si, x, y, alignment);
            return si;
        }

        /// <summary>
        /// Layer offset is fixed at 0 and dragging is always enabled for literal image placement.
        /// </summary>
        public void AddImageLiteral(ScreenImage im, int x = 0, int y = 0, Alignment alignment = Alignment.TopLeft)
        {
            _Stage.PlaceChildLiteral(im, new Vector2d(x, y), alignment.X(), alignment.Y(), 0, true);
        }

        public ScreenImage AddImageLiteral(ImageSource image, int x, int y, int width, int height)
        {
            var si = new ScreenImage(image);
            // The image is stretched to width by height before placing, and its corner is aligned
            // Low on both axes at (x, y).
            si.StretchToFit(new Vector2d(width, height));
            _Stage.PlaceChildLiteral(si, new Vector2d(x, y), AlignmentType.Low, AlignmentType.Low, 0, true);
            return si;
        }

        public ScreenImage AddImageFractional(string filename, Vector2d position, Vector2d size, Alignment alignment = Alignment.CenterCenter)
        {
            return AddImageFractional((ImageSource)BitmapImage.FromFile(filename), position, size, alignment);
        }
        public ScreenImage AddImageFractional(Bitmap image, Vector2d position, Vector2d size, Alignment alignment = Alignment.CenterCenter)
        {
            return AddImageFractional((ImageSource)new BitmapImage(image, true), position, size, alignment);
        }

        public ScreenImage AddImageFractional(ImageSource image, Vector2d position, Vector2d size, Alignment alignment = Alignment.CenterCenter)
        {
            var si = new ScreenImage(image);
            // This overload's parameter order differs: position, alignment, then size.
            AddImageFractional(si, position, alignment, size);
            return si;
        }

        public void AddImageFractional(ScreenImage item, Vector2d pos, Alignment alignment = Alignment.CenterCenter, Vector2d? size = null)
        {
            // The image is set to fill its allocated space before placement. With a null size,
            // that space is a zero size.
            item.UpdateFillAllocatedSpace(true);
            var placement = Placement.Fractional(pos, size == null ? new Vector2d(0, 0) : size.Value, alignment.X(), alignment.Y());
            _Stage.PlaceChild(item, placement, 0, null, true);
        }
    }
}
