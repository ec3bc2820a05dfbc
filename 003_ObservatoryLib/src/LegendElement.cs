/*
 * Builds one legend row: a square of BoxSize filled with Color, followed by a text label, laid
 * side by side in a horizontal stack panel inside a canvas with a dark border. The constructor
 * sets the four properties before calling Init, because Generate reads all of them to build the
 * row.
 */
using ObservatoryLib;

namespace ObservatoryLib
{
    public class LegendElement : ScreenCanvas
    {
        public Vector2d BoxSize { get; private set; }

        public double FontSize { get; private set; }

        public string Label { get; private set; }
        public IColor Color { get; private set; }

        public LegendElement(Vector2d boxSize, double fontSize, string label, IColor color) : base(null, null, "canvas")
        {
            BoxSize = boxSize;
            this.FontSize = fontSize;
            this.Label = label;
            this.Color = color;
            Init(Generate(), ScreenBorder.DefaultDarkBorder("background default"));
        }

        /// <summary>
        /// The element reports no color range and returns null.
        /// </summary>
        public override Bounds<IColor> ColorMinMax()
        {
            return null;
        }

        protected ScreenStackPanel Generate()
        {
            var main = new ScreenStackPanel("screenstackpanel");
            main.IsHorizontal = true;
            // The square is a single quad inside its own canvas, and this canvas goes into the
            // stack before the label.
            var box = new ScreenCanvas(new Screen1Quad(this.BoxSize, this.Color, null, "quad1"), null, "canvas");
            var text = new ScreenLabel(this.Label, this.FontSize);
            main.AddToStack(box);
            main.AddToStack(text);
            return main;
        }
    }
}
