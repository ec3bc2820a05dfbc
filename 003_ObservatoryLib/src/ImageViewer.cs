/*
 * Shows an image source as a 2D plot with one plot unit per pixel, and reports the pixel
 * coordinates and that pixel's value in a bottom label whenever the image is clicked. The
 * constructor builds the plot image, the label, a colour bar for real-valued sources and a
 * checkbox, and hooks the image's click event to OnImageClicked, which gets the value from
 * GetValueString. The checkbox and EnableDisableInteractions both use ImageName: passing it to the
 * image turns interactions on, and passing null turns them off.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class ImageViewer : Plot2d
    {
        public readonly IImageSource Source;
        public BitmapImage BmpSource { get { return Source as BitmapImage; } }
        public RealImage RealSource { get { return Source as RealImage; } }
        public readonly PlotImage2 Image;
        public readonly ScreenLabel CoordLabel;
        public bool ShowingClickLabel { get; private set; }
        public readonly ContinuousColorBar ColorBar;

        public readonly ScreenCheckBox EnableCheck;
        public bool EnableInteractions { get; private set; }

        public ImageViewer(string filename) : this(Bitmap.FromFile(filename)) { }
        public ImageViewer(Bitmap image) : this(new BitmapImage(image, true), ColorMapType.Gray) { }
        /// <summary>
        /// Its initializer runs before any constructor body, so the name is ready when the plot
        /// image and EnableDisableInteractions use it.
        /// </summary>
        public Name ImageName = Name.NewName();

        public ImageViewer(IImageSource source, ColorMapType colorMap = ColorMapType.Gray) : base(true)
        {
            Source = source;
            double w = source.Width;
            double h = source.Height;
            // The four corners span 0 to w and 0 to h, so a 640 by 480 source covers 640 by 480
            // plot units.
            Image = new PlotImage2(source,
                new Vector2d(0, h),
                new Vector2d(w, h),
                new Vector2d(w, 0),
                new Vector2d(0, 0), ImageName);
            Add(Image);
            CoordLabel = new ScreenLabel("");
            Stage.PlaceChild(CoordLabel, Placement.BottomCenter(0.03), 0, null, true);
            Image.ClickedAtPixel += OnImageClicked;
            Camera.FlipUpsideDown(true, true);
            Axes.SetScaleEquality(true);
            ColorRange.SetColorMap(colorMap);
            // Only real-valued sources get a colour bar, and for bitmap sources ColorBar stays
            // null.
            if (source is RealImage)
            {
                ColorBar = AddColorBar();
            }

            ShowingClickLabel = true;

            EnableCheck = new ScreenCheckBox("Enable Image Interactions", true);
            EnableCheck.Checked += EnableDisableInteractions;
            Stage.PlaceChild(EnableCheck, Placement.LowerLeft(0.03, 0.03), 0, null, false);
            EnableInteractions = true;
        }

        public void ShowHidePixelLabel(bool show)
        {
            ShowingClickLabel = show;
            CoordLabel.IsVisible = ShowingClickLabel;
        }

        /// <summary>
        /// Keeps the checkbox, the EnableInteractions flag and the image in step, whether the call
        /// comes from code or from the checkbox's Checked event.
        /// </summary>
        public void EnableDisableInteractions(bool enable)
        {
            EnableCheck.SetIsChecked(enable);
            EnableInteractions = enable;
            if (enable)
            {
                Image.EnableDisableInteractions(ImageName);
            }
            else
            {
                Image.EnableDisableInteractions(null);
            }
        }

        void OnImageClicked(Vector2d pix)
        {
            string label = "Pixel: " + pix.X.ToString("f2") + "," + pix.Y.ToString("f2");
            label += GetValueString(pix);
            CoordLabel.ReplaceText(label);
        }

        string GetValueString(Vector2d pix)
        {
            if (BmpSource != null)
            {
                // Coordinates are truncated toward zero, so a click at 12.7, 3.2 reads pixel 12,
                // 3.
                Color c = BmpSource.Source.GetPixel((int) pix.X, (int) pix.Y);
                return " | RGBA: " + c.R + "," + c.G + "," + c.B + "," + c.A;
            }
            // Reached for any source that is not a BitmapImage; sources that are neither kind
            // have no value to show.
            if (RealSource == null)
            {
                return "";
            }
            return " | Value: " + RealSource[(int) pix.X, (int) pix.Y];
        }

        static List<string> Extensions = new List<string>() {"png", "jpg", "bmp", "jpeg", "gif"};
    }
}
