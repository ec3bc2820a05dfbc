using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Represents a color map, which is a collection of colors on the interval [0,1] that maps values to colors.
    /// Color maps are used in gradients and data visualization.
    /// </summary>
    public class ColorMap
    {
        public event Action<ColorMap> Updated;

        private List<KeyValuePair<double, Vector3d>> _Interp;

        public static Color DefaultTooLow = Colors.HotPink;

        public static Color DefaultTooHigh = Colors.Purple;

        public static Color DefaultNaN = Colors.Salmon;

        public ColorMapType Map { get; private set; }

        public Color TooLowColor { get; private set; }

        public Color TooHighColor { get; private set; }

        public Color NegInfColor { get; private set; }

        public Color PosInfColor { get; private set; }

        public Color NaNColor { get; private set; }

        public List<KeyValuePair<double, Vector3d>> Interp { get { return _Interp; } }

        private readonly double LowestColorLimit;
        private readonly double HighestColorLimit;
        private readonly Vector3d LowestColorValue;
        private readonly Vector3d HighestColorValue;

        /// <summary>
        /// Creates a new color map using the standard values.
        /// </summary>
        /// <param name="map"></param>
        /// <param name="tooLow"></param>
        /// <param name="tooHigh"></param>
        public ColorMap(ColorMapType map, Color? tooLow = null, Color? tooHigh = null, Color? negInf = null, Color? posInf = null, Color? nan = null) : this(map, ColorExtensions.InterpolationPoints(map), tooLow, tooHigh, negInf, posInf, nan)
        {

        }

        /// <summary>
        /// Creates a new color map starting at a dark color and ending at a light color.
        /// </summary>
        /// <param name="lo"></param>
        /// <param name="hi"></param>
        /// <param name="tooLow"></param>
        /// <param name="tooHigh"></param>
        public ColorMap(Color lo, Color hi, Color? tooLow = null, Color? tooHigh = null, Color? negInf = null, Color? posInf = null, Color? nan = null) : this(ColorMapType.Custom, new List<KeyValuePair<double, Vector3d>>() { new KeyValuePair<double, Vector3d>(0, ColorExtensions.ToVector3d(lo)), new KeyValuePair<double, Vector3d>(1, ColorExtensions.ToVector3d(hi)) }, tooLow, tooHigh, negInf, posInf, nan)
        {

        }

        public ColorMap(ColorMapType map, List<KeyValuePair<double, Vector3d>> interp, Color? tooLow = null, Color? tooHigh = null, Color? negInf = null, Color? posInf = null, Color? nan = null)
        {
            Map = map;
            _Interp = interp;
            TooLowColor = tooLow ?? DefaultTooLow;
            TooHighColor = tooHigh ?? DefaultTooHigh;
            // Infinities default to the same colors as out-of-range values unless given
            // separately.
            PosInfColor = posInf ?? DefaultTooHigh;
            NegInfColor = negInf ?? DefaultTooLow;
            NaNColor = nan ?? DefaultNaN;
            // The end anchors are cached for the fast paths in GetColor; interp must be non-empty
            // and sorted by ascending key.
            LowestColorLimit = interp[0].Key;
            LowestColorValue = interp[0].Value;
            HighestColorLimit = interp[interp.Count - 1].Key;
            HighestColorValue = interp[interp.Count - 1].Value;
        }

        /// <summary>
        /// Gets the color for a fraction on the interval [0,1].
        /// </summary>
        /// <param name="frac"></param>
        /// <returns></returns>
        public Color GetColor(double frac)
        {
            // NaN and infinities are checked first, because the range comparisons below would
            // treat infinities as merely too low or too high.
            if (double.IsNaN(frac))
                return NaNColor;

            if (double.IsNegativeInfinity(frac))
                return NegInfColor;

            if (double.IsPositiveInfinity(frac))
                return PosInfColor;

            // Out-of-range is judged against 0..1, not the anchor keys; a fraction between 0 and
            // the first key takes the first anchor color.
            if (frac < 0)
                return TooLowColor;

            if (frac > 1)
                return TooHighColor;

            if (frac <= LowestColorLimit)
                return LowestColorValue.ToColor();

            if (frac >= HighestColorLimit)
                return HighestColorValue.ToColor();

            var c = 0;
            // The end checks ensure a key at or above frac exists and c is at least 1.
            while (Interp[c].Key < frac)
                c++;

            var h = Interp[c];
            var l = Interp[c - 1];

            return (l.Value + (frac - l.Key) / (h.Key - l.Key) * (h.Value - l.Value)).ToColor();
        }

        public void SetTooLowColor(Color c)
        {
            TooLowColor = c;
            Updated?.Invoke(this);
        }
        public void SetTooHighColor(Color c)
        {
            TooHighColor = c;
            Updated?.Invoke(this);
        }
        public void SetNegInfColor(Color c)
        {
            NegInfColor = c;
            Updated?.Invoke(this);
        }
        public void SetPosInfColor(Color c)
        {
            PosInfColor = c;
            Updated?.Invoke(this);
        }
        public void SetNaNColor(Color c)
        {
            NaNColor = c;
            Updated?.Invoke(this);
        }

        /// <summary>
        /// Gets the colormap representation as an RGBA byte array of width 256.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBytes()
        {
            // Samples 256 evenly spaced fractions from 0 to 1 inclusive, giving 1024 bytes in R,
            // G, B, A order per entry.
            var list = ObsMath.Linspace(0.0, 1.0, 256).Select(i => GetColor(i)).ToList();
            var ret = new List<byte>();
            foreach (var c in list)
            {
                ret.Add(c.R);
                ret.Add(c.G);
                ret.Add(c.B);
                ret.Add(c.A);
            }
            return ret.ToArray();
        }
    }

}
