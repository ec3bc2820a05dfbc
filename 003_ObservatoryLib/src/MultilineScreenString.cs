/*
 * Breaks text into lines at spaces so that, where possible, no line is wider than a given width,
 * and stacks one ScreenString per line in a panel. The panel is placed at the left edge, the right
 * edge or the middle of that width, by the justification. The stage's minimum size is the width by
 * the line count times the font size, swapped for vertical text. Two static WrapText overloads do
 * the splitting, one by words and one by single characters; the constructor uses the word version.
 */
using ObservatoryLib.Extensions;
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib;

namespace ObservatoryLib
{
    public class MultilineScreenString : ScreenStage
    {
        public readonly string Text;
        public readonly double MaxWidth;
        public readonly double FontSize;
        public readonly double TotalHeight;
        public readonly string[] Lines;

        /// <summary>
        /// Left maps to Low, Center to Center and Right to High; any other value falls back to
        /// Center.
        /// </summary>
        public static AlignmentType GetAlignment(TextJustification j)
        {
            switch(j)
            {
                case TextJustification.Left:
                    return AlignmentType.Low;
                case TextJustification.Center:
                    return AlignmentType.Center;
                case TextJustification.Right:
                    return AlignmentType.High;
                default: return AlignmentType.Center;
            }
        }

        public bool TextIsVertical { get; private set; }

        public Color ForeColor { get; private set; }
        public Color BackColor { get; private set; }

        public MultilineScreenString(string text, double maxWidth, double fontSize = ScreenString.DefaultFontSize, Color? foreColor = null, 
            Color? backColor = null, bool isVertical = false, TextJustification justify = TextJustification.Left)
            :base(null)
        {
            Text = text;
            MaxWidth = maxWidth;
            FontSize = fontSize;
            ForeColor = foreColor ?? Colors.Black;
            BackColor = backColor ?? Colors.Transparent;
            TextIsVertical = isVertical;

            // Carriage returns, tabs and newlines are deleted, not turned into spaces, before the
            // text is split at spaces.
            Lines = WrapText(text, fontSize, maxWidth, ' ', '\r', '\t', '\n').ToArray();
            // Each line counts as one font size high, e.g. 3 lines at size 12 give 36.
            TotalHeight = FontSize * Lines.Length;

            ScreenStackPanel stack = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
            // The stack's cross-axis alignment follows the justification, so shorter lines line up
            // with the left edge, centre or right edge of the widest.
            stack.UpdateAlignment(AlignmentType.Low, GetAlignment(justify));
            stack.IsHorizontal = TextIsVertical;
            foreach (string s in Lines)
            {
                ScreenString ss = new ScreenString(s, fontSize, isVertical, foreColor, backColor);
                stack.AddToStack(ss);
            }
            switch(justify)
            {
                case TextJustification.Left:
                    PlaceChildLiteral(stack, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low, 0, false);
                    break;
                case TextJustification.Right:
                    PlaceChildLiteral(stack, new Vector2d(maxWidth, 0), AlignmentType.High, AlignmentType.Low, 0, false);
                    break;
                case TextJustification.Center:
                    PlaceChildLiteral(stack, new Vector2d(maxWidth / 2, 0), AlignmentType.Center, AlignmentType.Low, 0, false);
                    break;
                default:
                    // Unlike GetAlignment, which falls back to Center, an unknown justification
                    // here throws.
                    throw new Exception("Unrecognized text justification: " + justify);
            }

            // Vertical text swaps the axes, so the stacked height of the lines runs along X.
            if (TextIsVertical) SetMinSize(TotalHeight, MaxWidth);
            else SetMinSize(MaxWidth, TotalHeight);
        }

        public static IEnumerable<string> WrapText(string text, double fontSize, double maxWidth, char separator, params char[] stripChars)
        {
            // Null text yields no lines at all.
            if (text == null)
            {
                yield break;
            }

            foreach (char c in stripChars)
            {
                text = text.Replace(c + "", "");
            }

            // Runs of separators count as one, since empty words are dropped.
            string[] words = text.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            string sep = separator + "";
            double dx = CharBitmapSource.MeasureWidth(separator, fontSize);

            double width = 0;
            int ix0 = 0;
            int wordCount = words.Length;
            // Width counts each placed word plus one separator after it, and a word that would
            // push past maxWidth starts a new line. E.g. maxWidth 100, separator 5, three words of
            // 40: width becomes 45, then 90, then 90+40=130 breaks, so the first two words form a
            // line and the third starts the next.
            for (int i = 0; i < wordCount; i++)
            {
                double ds = ScreenString.MeasureString(words[i], fontSize);

                if (width + ds > maxWidth)
                {
                    // A line with no words yet takes the word anyway, so a word wider than
                    // maxWidth sits alone on its own line and is never split.
                    if (i > ix0)
                    {
                        string line = words.SkipTake(ix0, i - ix0).ToArray().ToEnumeratedString(sep);
                        yield return line;
                        ix0 = i;
                        width = 0;
                    }
                }

                width += ds;
                width += dx;
            }

            // The last group is always yielded, so any non-null text gives at least one line.
            yield return words.SkipTake(ix0, wordCount - ix0).ToEnumeratedString(sep);
        }

        public static IEnumerable<string> WrapText(string text, double fontSize, double maxWidth)
        {
            if (text == null)
            {
                yield break;
            }

            double width = 0;
            int ix0 = 0;
            // Breaks before the first character that would push the line past maxWidth; a
            // character wider than maxWidth still takes a line by itself.
            for (int i = 0; i < text.Length; i++)
            {
                double ds = CharBitmapSource.MeasureWidth(text[i], fontSize);

                if (width + ds > maxWidth)
                {
                    if (i > ix0)
                    {
                        string line = text.Substring(ix0, i - ix0);
                        ix0 = i;
                        width = 0;
                        yield return line;
                    }
                }

                width += ds;
            }

            // Unlike the word version, an empty string yields no lines.
            if (ix0 < text.Length)
            {
                yield return text.Substring(ix0);
            }
        }

    }
}
