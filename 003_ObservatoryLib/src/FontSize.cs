namespace ObservatoryLib
{
    public struct FontSize
    {
        /// <summary>How to calculate a font size in pixels: either we use the given Value as
        /// the exact number of pixels, or we use it as a scalar for a formula that calculates
        /// a good font size for a given window size.</summary>
        public enum Rule
        {
            /// <summary>Used the exact value - somewhat imprecise but also includes other scale factors.</summary>
            Explicit,
            /// <summary>Normal font size behavior: change it to fit the image.</summary>
            AutoScale
        }

        public Rule Method;
        /// <summary>
        /// Pixels for Explicit, a scale factor for AutoScale.
        /// </summary>
        public double Value;

        public FontSize(Rule method, double value)
        {
            Method = method;
            Value = value;
        }

        public static FontSize AutoScale(double scale = 1.0)
        {
            return new FontSize(Rule.AutoScale, scale);
        }

        /// <summary>
        /// Defaults to 16 pixels.
        /// </summary>
        public static FontSize Explicit (double value = 16)
        {
            return new FontSize(Rule.Explicit, value);
        }
    }
}
