/*
 * Converts colors between Color, normalized RGB vectors and HSL, adjusts alpha, brightness,
 * lightness and saturation, and builds piecewise-linear color maps. InterpolationPoints supplies a
 * list of (fraction, RGB in 0..1) anchors for a ColorMapType, InterpolateOnPoints blends linearly
 * between the two anchors around a fraction, and GetColor chains the two. The HSL adjustments go
 * through GetHSLFromRGB, then Modulate, then FromHSL, with hue in degrees and saturation and
 * lightness in 0..1. All members are static and share no state.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Extension methods for manipulating colors.
    /// </summary>
    public static class ColorExtensions
    {
        public static Color WithAlpha(this Color c, double alpha)
        {
            // Alpha in [0,1] is scaled to 0..255 and truncated, so 0.5 gives 127. Inputs outside
            // [0,1] are clamped to 0 or 255 below.
            int a = (int)(255 * alpha);
            if (a > 255)
                a = 255;
            if (a < 0)
                a = 0;
            return Color.FromArgb(a, c);
        }

        public static Vector3d GetColor(double fraction, ColorMapType map)
        {
            return InterpolateOnPoints(InterpolationPoints(map), fraction);
        }

        public static Vector3d GetColor(double value, double min, double max, ColorMapType map)
        {
            // Normalizes the value into the map's range: value 15 with min 10 and max 20 gives
            // 0.5. When max equals min, the result is NaN or an infinity, and InterpolateOnPoints
            // maps these to an end color.
            var frac = (value - min) / (max - min);
            return InterpolateOnPoints(InterpolationPoints(map), frac);
        }

        public static List<KeyValuePair<double, Vector3d>> InterpolationPoints(this ColorMapType map)
        {
            var pairs = new List<KeyValuePair<double, Vector3d>>();
            // The inline tables below list their keys in ascending order, which
            // InterpolateOnPoints relies on when it scans.
            if (map == ColorMapType.Gray)
            {
                pairs.Add(new KeyValuePair<double, Vector3d>(0, new Vector3d(0, 0, 0)));
                pairs.Add(new KeyValuePair<double, Vector3d>(1, new Vector3d(1, 1, 1)));
            }
            else if (map == ColorMapType.Rainbow)
            {
                pairs.Add(new KeyValuePair<double, Vector3d>(0, new Vector3d(0, 0, 0.8f)));
                pairs.Add(new KeyValuePair<double, Vector3d>(0.05f, new Vector3d(0f, 0f, 1)));
                pairs.Add(new KeyValuePair<double, Vector3d>(0.35f, new Vector3d(0, 1, 1)));
                pairs.Add(new KeyValuePair<double, Vector3d>(0.65f, new Vector3d(1, 1, 0)));
                pairs.Add(new KeyValuePair<double, Vector3d>(0.95f, new Vector3d(1, 0, 0)));
                pairs.Add(new KeyValuePair<double, Vector3d>(1, new Vector3d(0.8f, 0, 0)));
            }
            else if (map == ColorMapType.DarkRainbow)
            {
                // Hues 0 to 240 in 10-degree steps at full saturation and half lightness, so the
                // colors run from red through to blue. The keys are i/25, running 0, 0.04 … 0.96,
                // so fractions of 0.96 or more return the last color.
                pairs = Enumerable.Range(0, 25).Select(i => new KeyValuePair<double, Vector3d>(i / 25.0, ColorExtensions.ToVector3d(FromHSL(i * 10, 1.0, 0.5)))).ToList();
            }
            else if (map == ColorMapType.Blackbody)
            {
                void AddPair(double d, Vector3d v)
                {
                    // Anchors are written in 0..255 and scaled by 1/255 to match the 0..1 range
                    // that ToVector3d produces.
                    pairs.Add(new KeyValuePair<double, Vector3d>(d, (1 / 255.0) * v));
                }

                AddPair(0, new Vector3d(30, 0, 0));
                AddPair(0.15, new Vector3d(100, 15, 0));
                AddPair(0.3, new Vector3d(255, 75, 0));
                AddPair(0.5, new Vector3d(255, 130, 0));
                AddPair(0.7, new Vector3d(255, 229, 204));
                AddPair(0.9, new Vector3d(200, 220, 255));
                AddPair(1, new Vector3d(180, 200, 255));

                // Sorting by key guarantees the ascending order that the interpolation scan needs,
                // whatever order the AddPair calls appear in.
                pairs = pairs.OrderBy(i => i.Key).ToList();
            }
            else if (map == ColorMapType.BlueRed)
            {
                pairs.Add(new KeyValuePair<double, Vector3d>(0, Colors.Blue.ToVector3d()));
                pairs.Add(new KeyValuePair<double, Vector3d>(0.5, new Vector3d(1, 1, 1)));
                pairs.Add(new KeyValuePair<double, Vector3d>(1, Colors.Red.ToVector3d()));
            }
            else if (map == ColorMapType.Magma)
            {
                pairs = ViridisColorMaps.MagmaPoints();
            }
            else if (map == ColorMapType.Inferno)
            {
                pairs = ViridisColorMaps.InfernoPoints();
            }
            else if (map == ColorMapType.Plasma)
            {
                pairs = ViridisColorMaps.PlasmaPoints();
            }
            else if (map == ColorMapType.Viridis)
            {
                pairs = ViridisColorMaps.ViridisPoints();
            }
            else if (map == ColorMapType.Cividis)
            {
                pairs = ViridisColorMaps.CividisPoints();
            }
            else
            {
                // Any other map type, such as Custom, has no built-in anchors here.
                throw new ArgumentException("Colormap is not valid here.");
            }

            return pairs;
        }

        public static Vector3d InterpolateOnPoints(List<KeyValuePair<double, Vector3d>> values, double frac)
        {
            // NaN, negative infinity and fractions at or below the first key all return the first
            // color, so the scan below never starts before index 1.
            if (double.IsNaN(frac) || double.IsNegativeInfinity(frac) || frac <= values[0].Key)
                return values[0].Value;

            if (frac >= values[values.Count - 1].Key || double.IsPositiveInfinity(frac))
                return values[values.Count - 1].Value;

            var c = 0;
            // Finds the first anchor whose key is at or above frac. Because frac lies strictly
            // between the first and last keys, c ends at 1 or more, so c - 1 is a valid index.
            while (values[c].Key < frac)
                c++;

            var h = values[c];
            var l = values[c - 1];

            // Linear blend between the neighbouring anchors. For Rainbow at 0.5, l is (0.35, cyan
            // 0,1,1) and h is (0.65, yellow 1,1,0), and t = 0.15/0.3 = 0.5, which gives (0.5, 1,
            // 0.5).
            return l.Value + (frac - l.Key) / (h.Key - l.Key) * (h.Value - l.Value);
        }

        public static Color FromHSL(double h, double s, double l)
        {
            // In C#, % keeps the sign of the dividend, so -30 gives -30 here and is then shifted
            // to 330.
            h = h % 360.0;
            if (h < 0)
                h += 360;

            // C is the chroma, X is the second-largest channel before offset, and m lifts every
            // channel to the target lightness. For h=0, s=1, l=0.5: C=1, X=0, m=0, which gives
            // pure red.
            double C = (1 - Math.Abs(2 * l - 1)) * s;
            double X = C * (1 - Math.Abs((h / 60.0) % 2 - 1));
            double m = l - C / 2.0;
            Vector3d rgb;

            // Each 60-degree sextant of hue decides which channel gets C, which gets X and which
            // stays 0.
            if (h < 60)
                rgb = new Vector3d(C, X, 0);
            else if (h < 120)
                rgb = new Vector3d(X, C, 0);
            else if (h < 180)
                rgb = new Vector3d(0, C, X);
            else if (h < 240)
                rgb = new Vector3d(0, X, C);
            else if (h < 300)
                rgb = new Vector3d(X, 0, C);
            else
                rgb = new Vector3d(C, 0, X);

            // Adding m to every channel sets the lightness. ToColor then multiplies by 255 and
            // truncates.
            rgb = new Vector3d(rgb.X + m, rgb.Y + m, rgb.Z + m);

            return rgb.ToColor();
        }

        public static Vector3d GetHSLFromRGB(this Color color)
        {
            double c, s, l, h;
            double R = color.R / 255.0;
            double G = color.G / 255.0;
            double B = color.B / 255.0;

            double max = Math.Max(R, Math.Max(G, B));
            double min = Math.Min(R, Math.Min(G, B));
            c = max - min;
            // Grays have zero chroma, so their hue is undefined and is set to 0. In the red
            // branch, % can return a negative value: R=1, G=0, B=0.5 gives -0.5, which is -30
            // degrees after scaling and 330 after the correction below.
            if (c == 0)
                h = 0;
            else if (max == R)
                h = ((G - B) / c) % 6;
            else if (max == G)
                h = (B - R) / c + 2;
            else
                h = (R - G) / c + 4;
            h *= 60;
            if (h < 0) h += 360;
            l = (max + min) * 0.5;
            // The c == 0 check covers lightness 0 and 1, where the denominator would be zero. In
            // those cases chroma is also zero.
            s = c == 0 ? 0 : c / (1 - Math.Abs(2 * l - 1));
            // The vector carries hue in X (degrees), saturation in Y and lightness in Z. The
            // modulate and make methods read it this way.
            return new Vector3d(h, s, l);
        }

        public static Color Darken(this Color c)
        {
            return ModulateBrightness(c, -0.1);
        }

        public static Color Brighten(this Color c)
        {
            return ModulateBrightness(c, 0.10);
        }

        public static Color Brighten(this Color c, double amount)
        {
            // Math.Abs forces the direction, so a negative amount still brightens.
            return ModulateBrightness(c, Math.Abs(amount));
        }

        public static Color Darken(this Color c, double amount)
        {
            // Negating the absolute value forces darkening whatever sign is passed.
            return ModulateBrightness(c, -1 * Math.Abs(amount));
        }

        public static Color ModulateBrightness(this Color c, double amount)
        {
            // A positive amount moves each channel that fraction of the way toward 255: R=100 at
            // 0.1 becomes 100 + 15.5 = 115 after truncation.
            if (amount > 0)
            {
                double r = c.R + amount * (255 - c.R);
                double g = c.G + amount * (255 - c.G);
                double b = c.B + amount * (255 - c.B);
                return Color.FromArgb((int)c.A, (int)r, (int)g, (int)b);
            }

            // A negative amount scales each channel toward 0: R=100 at -0.1 becomes 90. Alpha is
            // passed through unchanged in both branches.
            if (amount < 0)
            {
                amount *= -1;
                var r = (1 - amount) * c.R;
                var g = (1 - amount) * c.G;
                var b = (1 - amount) * c.B;
                return Color.FromArgb((int)c.A, (int)r, (int)g, (int)b);
            }

            return c;
        }

        /// <summary>
        /// Modulates the luminosity of this color by some amount within [-1, +1].
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <param name="amount">The amount by which to modulate the color.</param>
        /// <returns>The new color.</returns>
        public static Color ModulateLuminosity(this Color c, double amount)
        {
            var hsl = c.GetHSLFromRGB();
            // Lightness 0.5 with amount 0.2 moves 20% of the way to 1, which gives 0.6.
            var z = Modulate(hsl.Z, amount, 0, 1);
            var f = FromHSL(hsl.X, hsl.Y, z);
            return Color.FromArgb((int)c.A, f);
        }

        /// <summary>
        /// Makes this color more bright
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <param name="amount">The amoung by which to brighten the color.</param>
        /// <returns>The brightened color.</returns>
        public static Color MakeBright(this Color c, double amount = 0.2)
        {
            // After the lightness change, saturation moves halfway toward 1.
            return c.ModulateLuminosity(amount).ModulateSaturation(0.5);
        }

        /// <summary>
        /// Makes this color darker
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <returns>The darkened color.</returns>
        public static Color MakeDark(this Color c)
        {
            return c.ModulateLuminosity(-0.3);
        }

        /// <summary>
        /// Makes this color lighter.
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <returns>The lightened color.</returns>
        public static Color MakeLight(this Color c)
        {
            return c.ModulateLuminosity(0.6);
        }

        /// <summary>
        /// Makes this color desaturated and lighter.
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <returns>The faint color.</returns>
        public static Color MakeFaint(this Color c)
        {
            var hsl = c.GetHSLFromRGB();
            // Keeps hue and saturation and fixes lightness at 0.95, close to white.
            return FromHSL(hsl.X, hsl.Y, 0.95);
        }

        /// <summary>
        /// Makes this color pastel.
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <returns>The pastel color.</returns>
        public static Color MakePastel(this Color c)
        {
            var hsl = c.GetHSLFromRGB();
            // Forces full saturation and a fixed lightness of 0.85. Only the hue of the input
            // survives.
            return FromHSL(hsl.X, 1.0, 0.85);
        }

        /// <summary>
        /// Creates a pastel gray color.
        /// </summary>
        /// <returns>The pastel gray color.</returns>
        public static Color MakePastelGray()
        {
            var hsl = Colors.Gray.GetHSLFromRGB();
            return FromHSL(hsl.X, hsl.Y, 0.85);
        }

        /// <summary>
        /// Modulates the saturation of this color by some amount within [-1, +1].
        /// </summary>
        /// <param name="c">The base color.</param>
        /// <param name="amount">The amount by which to modulate the color.</param>
        /// <returns>The new color.</returns>
        public static Color ModulateSaturation(this Color c, double amount)
        {
            var hsl = c.GetHSLFromRGB();
            var s = Modulate(hsl.Y, amount, 0, 1);
            return FromHSL(hsl.X, s, hsl.Z);
        }

        private static double Modulate(double value, double amount, double min, double max)
        {
            // Zero returns the value untouched and skips the clamping below.
            if (amount == 0)
                return value;

            // A positive amount moves the value that fraction of the way to max, and a negative
            // one toward min: value 0.4 with amount -0.5 and min 0 gives 0.2.
            amount = amount.Clamp(-1, 1);
            double ret;
            if (amount > 0)
                ret = value + amount * (max - value);
            else
                ret = value + -1 * amount * (min - value);

            return ret.Clamp(min, max);
        }

        #region Conversion

        public static Vector3d ToVector3d(this Color c)
        {
            // Channels are normalized to 0..1, unlike AsVector3d, which keeps the raw 0..255
            // values.
            return new Vector3d(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f);
        }

        public static Vector4 ToVector4(this Color c)
        {
            // Same normalization as ToVector3d, with alpha added as the fourth component.
            return new Vector4(c.R / 255.0f, c.G / 255.0f, c.B / 255.0f, c.A / 255.0f);
        }

        public static Vector3d AsVector3d(this Color c)
        {
            return new Vector3d(c.R, c.G, c.B);
        }

        public static Color ToColor(this Vector3d v)
        {
            // Expects components in 0..1, scales them by 255 and truncates: 0.5 becomes 127.
            return Color.FromArgb((int)(v.X * 255), (int)(v.Y * 255), (int)(v.Z * 255));
        }

        #endregion
    }
}
