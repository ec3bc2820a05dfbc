/*
 * Describes text to draw. PrintingSpec holds the label and its font size, direction and colors,
 * and PrintingDefinition places one such spec in a pixel rectangle given by an upper-left corner
 * and a size. PrintingSpec can build a ScreenString from its fields. It compares by value over all
 * five fields.
 */
using System.Runtime.CompilerServices;
using ObservatoryLib;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public struct PrintingDefinition
    {
        public PrintingSpec Spec;
        public string Label => Spec.Label;
        public Vector2d UpperLeft;
        public Vector2d PixelSize;
        /// <summary>
        /// The corner is computed each time, so moving or resizing keeps it consistent; for
        /// example, upper left (10, 20) with size (100, 30) gives (110, 50).
        /// </summary>
        public Vector2d LowerRight => UpperLeft + PixelSize;

        public PrintingDefinition(string label, double fontSize, Vector2d upperLeft, Vector2d pixelSize, Color foreColor, Color backColor, bool textIsVertical = false)
        {
            Spec = new PrintingSpec(label, fontSize, foreColor, backColor, textIsVertical);
            UpperLeft = upperLeft;
            PixelSize = pixelSize;
        }
    }

    public struct PrintingSpec
    {
        public string Label;
        public double FontSize;
        public bool TextIsVertical;
        public Color ForeColor;
        public Color BackColor;

        public PrintingSpec(string label, double fontSize, Color foreColor, Color backColor, bool textIsVertical = false)
        {
            Label = label;
            FontSize = fontSize;
            ForeColor = foreColor;
            BackColor = backColor;
            TextIsVertical = textIsVertical;
        }

        public ScreenString MakeString()
        {
            return new ScreenString(Label, FontSize, TextIsVertical, ForeColor, BackColor, null);
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PrintingSpec))
            {
                return false;
            }

            var other = (PrintingSpec)obj;

            // String equality compares labels by content. All five fields must match, which keeps
            // Equals consistent with GetHashCode.
            if (Label != other.Label)
            {
                return false;
            }

            if (FontSize != other.FontSize)
            {
                return false;
            }

            if (TextIsVertical != other.TextIsVertical)
            {
                return false;
            }

            if (ForeColor != other.ForeColor)
            {
                return false;
            }

            if (BackColor != other.BackColor)
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // Each field's hash h enters as 17*h + 23 and the terms are multiplied, so equal specs
            // always hash alike. Overflow wraps in C#'s default unchecked arithmetic.
            return 23 * (17 * Label.GetHashCode() + 23) * (17 * FontSize.GetHashCode() + 23) * (17 * TextIsVertical.GetHashCode() + 23) * (17 * ForeColor.GetHashCode() + 23) * (17 * BackColor.GetHashCode() + 23);
        }
    }
}
