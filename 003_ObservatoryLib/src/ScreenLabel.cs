/*
 * Shows a fixed piece of text as a canvas that holds one ScreenString inside a ScreenBorder, and
 * re-raises clicks as LabelClick carrying the current text. Its static helpers estimate the size
 * of a string or of a whole label before one is built, using the same per-character measurement
 * that ScreenString uses.
 */
using System;
using ObservatoryLib.Forms;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class ScreenLabel : ScreenCanvas
    {
        ScreenString String;
        public string Text { get { return String.Text; } }
        public bool TextIsVertical { get { return String.TextIsVertical; } }
        public Color ForeColor { get { return String.ForeColor; } }
        public Color BackColor { get { return String.BackColor; } }

        /// <summary>
        /// Margin and padding are each a quarter of the font size, so 16 gives 4 and 4. The border
        /// is an eighth of the font size (2 at size 16) when the label is selectable, and zero
        /// otherwise.
        /// </summary>
        public ScreenLabel(string text, double fontSize = ScreenString.DefaultFontSize, bool selectable = false, bool isTransparent = false, bool textIsVertical = false, Color? foreColor = null, Color? backColor = null, CharPool pool = null) : base(null, null, "label: " + text)
        {
            String = new ScreenString(text, fontSize, textIsVertical, foreColor, backColor, pool);
            SetMargin(fontSize / 4);
            SetPadding(fontSize / 4);

            // The background stays white unless the label is transparent, so a selectable opaque
            // label pairs a white background with the selectable white border set.
            TargetStateSet<Color> selBackColor = new TargetStateSet<Color>(Colors.White);
            TargetStateSet<Color> borderColor;
            if (selectable)
            {
                if (isTransparent)
                {
                    borderColor = ScreenBorder.SelectableBorderTransparent();
                    selBackColor = ScreenBorder.SelectableBorderTransparent();
                }
                else
                {
                    borderColor = ScreenBorder.SelectableBorderWhite();
                }
            }
            else
            {
                if (isTransparent)
                {
                    borderColor = new TargetStateSet<Color>(Colors.Transparent);
                    selBackColor = new TargetStateSet<Color>(Colors.Transparent);
                }
                else
                {
                    borderColor = new TargetStateSet<Color>(Colors.White);
                }
            }

            double border = selectable ? (fontSize / 8) : 0;
            ScreenBorder sb = new ScreenBorder("", selBackColor, borderColor, border);
            Init(String, sb);
            // The handler reads Text when the click arrives, so listeners get any text set later
            // through ReplaceText.
            Click += OnClick;
        }

        /// <summary>
        /// Matches the quarter-font-size margin and padding that the constructor sets, which
        /// SizeOfLabel relies on.
        /// </summary>
        public static double DefaultSpacing(double fontSize) => fontSize / 4;

        public static Vector2d SizeOfString(string label, double fontSize = 16, bool isVertical = false)
        {
            double length = ScreenString.MeasureString(label, fontSize);
            // For vertical text the measured run becomes the height and the font size becomes the
            // width.
            if (isVertical)
            {
                return new Vector2d(fontSize, length);
            }
            return new Vector2d(length, fontSize);
        }

        public static Vector2d SizeOfLabel(string label, double fontSize = 16)
        {
            double spacing = DefaultSpacing(fontSize);
            Vector2d baseSize = new Vector2d(ScreenString.MeasureString(label, fontSize), fontSize);

            // Four spacings cover margin and padding on both sides; at font size 16 the spacing is
            // 4, so 16 is added to both width and height.
            double margins = spacing * 4;
            return baseSize + new Vector2d(margins, margins);
        }

        public void UpdateForeColor(Color color)
        {
            String.UpdateForeColor(color);
        }

        public void UpdateBackColor(Color color)
        {
            String.UpdateBackColor(color);
        }

        public void ReplaceText(string text)
        {
            String.ReplaceText(text);
        }

        /// <summary>
        /// Raised with the label's text when the label is clicked.
        /// </summary>
        public event Action<string> LabelClick;

        private void OnClick(MouseEventArgs obj)
        {
            LabelClick?.Invoke(Text);
        }


        public override string ToString()
        {
            // An empty text is shown as a placeholder so the label still reads clearly in lists
            // and logs.
            return "Lbl: " + (Text.Length == 0 ? "[No text]" : Text);
        }
    }
}
