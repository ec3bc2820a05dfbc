using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// A class for constructing a colormap by defining anchor points.
    /// </summary>
    public class ColorMapBuilder
    {
        public Color TooLowColor;
        public Color TooHighColor;
        public Color NegInfColor;
        public Color PosInfColor;
        public Color NaNColor;

        /// <summary>
        /// Keyed by fraction, so adding a second color at the same fraction replaces the first.
        /// </summary>
        private Dictionary<double, Color> _Anchors = new Dictionary<double, Color>();

        public ColorMapBuilder(Color? tooLow = null, Color? tooHigh = null, Color? negInf = null, Color? posInf = null, Color? nan = null)
        {
            TooLowColor = tooLow ?? ColorMap.DefaultTooLow;
            TooHighColor = tooHigh ?? ColorMap.DefaultTooHigh;
            PosInfColor = posInf ?? ColorMap.DefaultTooHigh;
            NegInfColor = negInf ?? ColorMap.DefaultTooLow;
            NaNColor = nan ?? ColorMap.DefaultNaN;
        }

        /// <summary>
        /// Adds a new anchor point at the specified fraction with the specified color.
        /// </summary>
        /// <param name="frac"></param>
        /// <param name="color"></param>
        /// <exception cref="Exception"></exception>
        public void AddAnchorPoint(double frac, Color color)
        {
            if (frac < 0 || frac > 1)
                throw new Exception("Fraction must be on the interval [0,1]");

            _Anchors[frac] = color;
        }

        /// <summary>
        /// Builds a new colormap from this builder.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public ColorMap CreateMap()
        {
            if (_Anchors.Count < 2)
                throw new Exception("Cannot create color map with fewer than 2 anchor points.");

            // ColorMap interpolation needs ascending keys, so the anchors are sorted.
            var list = _Anchors.OrderBy(i => i.Key).Select(i => new KeyValuePair<double, Vector3d>(i.Key, i.Value.ToVector3d())).ToList();
            return new ColorMap(ColorMapType.Custom, list, TooLowColor, TooHighColor, NegInfColor, PosInfColor, NaNColor);
        }
    }
}
