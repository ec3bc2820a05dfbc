/*
 * Converts font size settings into pixel sizes that scale with the window, and derives label
 * standoff distances from a font size.
 */
using System;

namespace ObservatoryLib
{
    public class AxisFontSizer
    {
        private const double _MinFontSize = 8;
        private const double _FontFracSize = .02;
        private const double _TickLabelStandoffFontSizeFraction = .25;
        private const double _LabelStandOffFontSizeFraction = .25;

        public Drawing.Size WindowSize { get; private set; }
        private double _WindowScale { get { return .5 * (WindowSize.Width + WindowSize.Height); } }

        public void SetWindowSize(Drawing.Size windowSize)
        {
            WindowSize = windowSize;
        }

        public double TickStandoffPixels(double fontSize, double rows)
        {
            // The standoff is the given rows of text plus a quarter font height. Size 12 with 2
            // rows gives 12 × 2.25 = 27 pixels.
            return fontSize * (rows + _TickLabelStandoffFontSizeFraction);
        }
        public double AxisLabelStandoffPixels(double fontSize)
        {
            return fontSize * _LabelStandOffFontSizeFraction;
        }
        /// <summary>
        /// 2% of the mean of window width and height, never below 8. An 800x600 window gives 700 ×
        /// 0.02 = 14. A 300x200 window gives 5, which is raised to 8.
        /// </summary>
        public double AutoTextSize { get { return Math.Max(_MinFontSize, _WindowScale * _FontFracSize); } }
        public double FontSizePixels(FontSize fs)
        {
            switch (fs.Method)
            {
                case FontSize.Rule.Explicit:
                    return fs.Value;
                default:
                    return fs.Value * AutoTextSize;
            }
        }
    }
}
