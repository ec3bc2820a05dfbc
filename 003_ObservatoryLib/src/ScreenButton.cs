/*
 * Builds clickable canvases that wrap a foreground (text, image or any screen element) in a border
 * background, and triangular arrow buttons. Every constructor ends in the (foreground, background)
 * constructor, which supplies a gradient border when none is given and calls Init once with both
 * parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector = System.Numerics.Vector2;

namespace ObservatoryLib
{
    public class ScreenButtonString : ScreenButton
    {
        public string Text;
        public ScreenButtonString(string text) : base(text)
        {
            this.Text = text;
        }
    }

    public class ScreenButton : ScreenCanvas
    {
        public ScreenButton(Drawing.Bitmap image, Vector2d? size=null) : this(new BitmapImage(image), size) { }
        public ScreenButton(ImageSource content, Vector2d? size=null) : this(
            new ScreenImage(content, humanName: "an image", fixedSize: size),
            DefaultBorder())
        { }
        /// <summary>
        /// Image-button border: white fill, a three-state outline and thickness 2, built anew on
        /// each call.
        /// </summary>
        public static ScreenBorder DefaultBorder()
        {
            return new ScreenBorder("",
                new TargetStateSet<ObservatoryLib.Drawing.Color>(Colors.White),
                new TargetStateSet<ObservatoryLib.Drawing.Color>(Colors.FaintGray, Colors.Gray, Colors.Blue),
                2);
        }
        /// <summary>
        /// Margin and padding are a quarter of the font size, e.g. 4 each at size 16.
        /// </summary>
        public ScreenButton(string text, double fontSize = ScreenString.DefaultFontSize)
            : this(new ScreenString(text, fontSize), null)
        {
            this.SetMargin(fontSize / 4);
            this.SetPadding(fontSize / 4);
        }
        public ScreenButton(ScreenButton other) : this(other.Foreground, other.Background) { }
        public ScreenButton(ScreenBase foreground, ScreenBorder background = null)
            : base(null, null, "button: " + foreground.SyncableName)
        {
            // Fallback background: three states share the faint gray and the fourth is a darker
            // shade, drawn as a gradient.
            if (background == null)
            {
                var upCol = Colors.FaintGray;
                var downCol = upCol.Darken();
                background = new ScreenBorder("", new TargetStateSet<ObservatoryLib.Drawing.Color>(upCol, upCol, upCol, downCol), ScreenBorder.SelectableBorderDark(), 2);
                background.SetFillGradient(true);
            }
            this.Init(foreground, background);
        }

        public static ScreenButton ArrowButton(double size, ArrowDirection dir)
        {
            var btn = new ScreenButton(ArrowButtonStage(size, dir), background: null);
            btn.SetPadding(0);
            btn.SetMargin(0);
            return btn;
        }
        public static ScreenStage ArrowButtonStage(double size, ArrowDirection dir)
        {
            // The triangle's radius is a fifth of size, and repeating the first vertex makes the
            // quad a triangle.
            var verts = UpDownArrowVertices(size * 0.2, dir);
            var name = dir.ToString() + "arrow";
            var screenArr = new Screen1Quad(verts[0], verts[1], verts[2], verts[0], Colors.Black, null, name);
            int wid = (int)Math.Ceiling(size);
            var arrCan = new ScreenStage();
            arrCan.SetMinSize(new Vector2d(wid, wid));
            arrCan.PlaceChildFractional(screenArr, new Vector2d(0.5, 0.5));
            return arrCan;
        }
        private static List<Vector2d> UpDownArrowVertices(double size, ArrowDirection dir)
        {
            double ang;
            switch (dir)
            {
                case ArrowDirection.Up: ang = Math.PI / 2; break;
                case ArrowDirection.Down: ang = 3 * Math.PI / 2; break;
                case ArrowDirection.Left: ang = Math.PI; break;
                case ArrowDirection.Right: ang = 0; break;
                default: ang = 0; break;
            }
            // Vertices sit at the tip angle and 90 degrees either side of it. Negating Y makes Up
            // point toward smaller Y, and subtracting the minimum moves the bounding box to the
            // origin. For Right with size 1, (0,-1), (1,0), (0,1) become (0,0), (1,1), (0,2).
            double ang1 = ang + Math.PI / 2;
            double ang2 = ang - Math.PI / 2;
            var verts = (new List<double> { ang1, ang, ang2 }).Select(i =>
                new Vector2d(Math.Cos(i), -Math.Sin(i)) * size)
                .ToList();
            var min = new Vector2d(verts.Min(i => i.X), verts.Min(i => i.Y));
            verts = verts.Select(i => i - min).ToList();
            return verts;
        }
    }
}
