using System;
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
	/** SpiralColorSequence generate colors by iterative movements inside an
	 * HSL cube, measuring distances on a disk so that the color H component
	 * is considered along the circumference of a circle. This algorithm
	 * allows for color selection where saturations and luminosities are
	 * non-constant, unlike the palette-based system.
	 */
	public class SpiralColorSequence : IColorSequence
	{
		public static double GoldenRatio = (Math.Sqrt(5) + 1) * 0.5;

		// Vector3d of { minH, minS, minL }; color = { 0..360, 0..1, 0..1 }
		private Vector3d _MinHsl;
		// Vector3d of { maxH, maxS, maxL }; color = { 0..360, 0..1, 0..1 }
		private Vector3d _MaxHsl;

		// A list of colors to avoid
		private List<Color> _Avoid;
		private Color _PrevColor;
		private readonly object _Baton = new object();

		/** NextPoint picks a new point inside an arbitrary box, given the previous
		 * point. The previous point is scaled into the unit cube, stepped there by
		 * NextPoint(Vector3d), and the result is scaled back into the box.
		 */
		public static Vector3d NextPoint(Vector3d min, Vector3d max, Vector3d lastPoint)
		{
			// We figure out where the last point was in the context of the cube
			// and continue the color spacing from there.
			var xScale = (lastPoint.X - min.X) / (max.X - min.X);
			// A range with equal min and max on an axis divides by zero here and gives NaN for
			// that component.
			var yScale = (lastPoint.Y - min.Y) / (max.Y - min.Y);
			var zScale = (lastPoint.Z - min.Z) / (max.Z - min.Z);
			var scaled = new Vector3d(xScale, yScale, zScale);

			// We come up with new 0..1 values for all the points in our vector,
			// then shift and scale them to match our cube.
			var np = NextPoint(scaled);
			// The unit-cube step is mapped back into the box, so every component of the result
			// lies between min and max.
			return min + np.ComponentWiseMultiply(max - min);
		}

		/* NextPoint takes an XYZ coordinate, all of them in the range [0, 1], and gives
		 * a new XYZ coordinate: X steps by the inverse golden ratio, and each following
		 * component steps by an amount driven by the new value of the one before it.
		 */
		public static Vector3d NextPoint(Vector3d prev)
		{
			// Stepping hue by the inverse golden ratio (about 0.618) spreads successive values
			// evenly around the cycle: from 0 it gives 0.618, 0.236, 0.854, and so on.
			var invG = 1.0 / GoldenRatio;
            var x = (prev.X + invG) % 1;

            // Saturation and luminosity step by an amount tied to the new hue, so all three
            // components move together and do not settle into a repeating pattern.
            var x2 = x * 10 * invG;
            var y = (prev.Y + x2) % 1;

            var y2 = y * 10 * invG;
            var z = (prev.Z + y2) % 1;

			return new Vector3d(x, y, z);
		}

        /// <summary>
        /// The hue range from -10 to 30 crosses 0, which takes in the reds on both sides of the
        /// wheel; this relies on FromHSL accepting a negative hue.
        /// </summary>
        public static SpiralColorSequence AlertColors(List<Color> avoid)
        {
            return new SpiralColorSequence(
                new Vector3d(-10, 0.6, 0.25),
                new Vector3d(30, 1.00, 0.70),
                avoid);
        }

        public static SpiralColorSequence WarningColors(List<Color> avoid)
        {
            return new SpiralColorSequence(
                new Vector3d(30, 0.6, 0.25),
                new Vector3d(55, 1.00, 0.70),
                avoid);
        }

        public static SpiralColorSequence GoodColors(List<Color> avoid)
        {
            return new SpiralColorSequence(
                new Vector3d(90, 0.6, 0.25),
                new Vector3d(250, 1.00, 0.80),
                avoid);
        }

        public static SpiralColorSequence NeutralColors(List<Color> avoid)
        {
            return new SpiralColorSequence(
                new Vector3d(0, 0, 0.1),
                new Vector3d(359, 0.20, 0.9),
                avoid);
        }

        // We skip M as it's easily confused for red.
        public static SpiralColorSequence Purples(List<Color> avoid)
        {
            return new SpiralColorSequence(
                new Vector3d(270, 0.5, 0.3),
                new Vector3d(330, 1, 0.8),
                avoid);
        }

		public SpiralColorSequence(Vector3d minHsl, Vector3d maxHsl, List<Color> avoid)
		{
			_MinHsl = minHsl; // Vector3d of { minH, minS, minL; color = { 0..360, 0..1, 0..1 }
			_MaxHsl = maxHsl; // Vector3d of { maxH, maxS, maxL; color = { 0..360, 0..1, 0..1 }
            _Avoid = avoid == null ? new List<Color>() : avoid;
            // The sequence begins from the minimum corner, so the first colour given out is
            // already one step past the range minimum.
            _PrevColor = ColorExtensions.FromHSL(_MinHsl.X, _MinHsl.Y, _MinHsl.Z);
		}

		public Color NextColor()
		{
			lock(_Baton)
			{
				var ret = NextCandidateColor(_PrevColor);

				var i = 0;
				while (IsTooCloseToAnother(ret))
				{
					// Keep stepping while the candidate is too close to a color to
					// avoid, giving up after a limited number of tries.
					ret = NextCandidateColor(ret);
					// After about a dozen extra steps the latest candidate is taken even if it is
					// still too close, so NextColor always returns.
					if (i++ > 10)
					{
						break;
					}
				}

				_PrevColor = ret;
				return ret;
			}
		}

		private bool IsTooCloseToAnother(Color ret)
		{
			var curXYZ = GetXYZ(ret);

			// No color should be too close to another.
			foreach (var c in _Avoid)
			{
				var avXYZ = GetXYZ(c);

				var dist = (avXYZ - curXYZ).Length;
				// The distance is measured in the unit cylinder from GetXYZ, so 0.01 only rejects
				// colours that are almost the same.
				if (dist < 0.01)
				{
					return true;
				}
			}

			return false;
		}

		private static Vector3d GetXYZ(Color ret)
		{
			var v = ret.GetHSLFromRGB();

			// Place the HSL color on a cylinder: hue as the angle, saturation
			// as the radius and luminosity as the height.
			var theta = (v.X * Math.PI) / 180.0;
			// Treating hue as an angle makes hues of 359 and 1 sit next to each other, and colours
			// with no saturation land on the axis whatever their hue.
			return new Vector3d(v.Y * Math.Cos(theta), v.Y * Math.Sin(theta), v.Z);
		}

		private Color NextCandidateColor(Color prev)
		{
			var v = prev.GetHSLFromRGB();
			var next = NextPoint(_MinHsl, _MaxHsl, v);

			return ColorExtensions.FromHSL(next.X, next.Y, next.Z);
		}

		/// <summary>
		/// Unlike NextColor this does not take the lock, so calling it while NextColor runs on
		/// another thread can lose the reset.
		/// </summary>
		public void Reset()
		{
			_PrevColor = ColorExtensions.FromHSL(_MinHsl.X, _MinHsl.Y, _MinHsl.Z);
		}

		public bool HasExhaustedColors
		{
			get
			{
				// New colours can always be generated, so this sequence never runs out.
				return false;
			}
		}
	}
}
