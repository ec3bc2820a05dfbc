using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	/// <summary>
	/// An equally binned moving average where the window size is balanced using 
	/// sqrt(num_vals) formula for a histogram. Each point in results
	/// is equally spaced from min to max accross desired range.
	/// Stats (mean and stdDev) are estimated.
	/// </summary>
	public class MovingAverage
	{
		/// <summary>
		/// A moving average over bins of width binWidth whose centres are binSpacing apart, running
		/// from minValue + binWidth/2 to maxValue - binWidth/2.
		/// </summary>
		public TrendType type;
		public WindowType window;
		public Vector2d[] raw;
		public double binWidth;
		public double binSpacing;

		// Range Of Average
		public double minValue;
		public double maxValue;
		public double[] SampleAt
		{
			get
			{
				var spc = binSpacing;
				var wid = binWidth;

				return ObsMath.RegularSpacing(minValue + wid / 2.0, maxValue - wid / 2.0, spc).ToArray();
			}
		}
		public MovingAverage(TrendType type, WindowType window, Vector2d[] raw, double binWidth, double binSpacing, double minValue, double maxValue)
		{
			this.type = type;
			this.window = window;
			this.raw = raw;
			this.binWidth = binWidth;
			this.binSpacing = binSpacing;
			this.minValue = minValue;
			this.maxValue = maxValue;
		}
		public MovingAverage(MovingAverage other) : this(other.type, other.window, other.raw, other.binWidth, other.binSpacing, other.minValue, other.maxValue) { }

		public static MovingAverage GetDefinition(TrendType type, WindowType window, Vector2d[] raw, double binWidth, double binSpacing)
		{
			return new MovingAverage(type, window, raw, binWidth, binSpacing, raw.Min(i => i.X), raw.Max(i => i.X));
		}
		public static MovingAverage FromDefaultWithBounds(Vector2d[] raw, double min, double max)
		{
			var pts = raw.Select(i => i.X).Where(i => i.IsInRange(min, max));
			// Both bin width and spacing are the range divided by sqrt(count). For example, 100
			// points spanning 0..50 give 50/10 = 5. An empty range makes Max throw.
			var den = (pts.Max() - pts.Min()) / Math.Sqrt(pts.Count());
			return new MovingAverage(TrendType.AverageWithStdDev, WindowType.BoxCar, raw, den, den, min, max);
		}
		public static MovingAverage FromDefault(Vector2d[] raw)
		{
			return FromDefaultWithBounds(raw, raw.Min(i => i.X), raw.Max(i => i.X));
		}

		public Dictionary<double, Measurement> Calculate()
		{
			var leftOfBins = SampleAt.Select(i => i - binWidth / 2.0).ToList();
			var rightOfBins = SampleAt.Select(i => i + binWidth / 2.0).ToList();
			// An outer edge that misses minValue or maxValue only by rounding is put on it, so a point
			// there is counted, as RegularSpacing keeps a centre that passes max only by rounding.
			if (leftOfBins.Count > 0 && Math.Abs(leftOfBins[0] - minValue) <= 1e-9 * binSpacing) { leftOfBins[0] = minValue; }
			if (rightOfBins.Count > 0 && Math.Abs(rightOfBins[rightOfBins.Count - 1] - maxValue) <= 1e-9 * binSpacing) { rightOfBins[rightOfBins.Count - 1] = maxValue; }

			var valuesInBins = Enumerable.Range(0, leftOfBins.Count)
				.Select(i => new KeyValuePair<int, List<double>>(i, new List<double>()))
				.ToDictionary();
			var weightsInBins = valuesInBins.Keys.ToDictionary(i => i, i => new List<double>());

			foreach (var pt in raw)
			{
				// Only raw points inside [minValue, maxValue] are counted.
				if (pt.X < minValue || pt.X > maxValue) { continue; }
				int iLow = int.MinValue;
				// iLow is the last bin whose left edge is strictly below x (or the first bin, for x on
				// its left edge), and iHigh is the first bin whose right edge is at or above x. The
				// point goes into every bin from iHigh to iLow, which is more than one bin when bins
				// overlap.
				for (int i = leftOfBins.Count - 1; i >= 0; i--)
				{
					if (leftOfBins[i] < pt.X || i == 0 && leftOfBins[i] == pt.X)
					{
						iLow = i;
						break;
					}
				}
				int iHigh = int.MaxValue;
				for (int i = 0; i < rightOfBins.Count; i++)
				{
					if (rightOfBins[i] >= pt.X)
					{
						iHigh = i;
						break;
					}
				}

				for (int i = iHigh; i <= iLow; i++)
				{
					valuesInBins[i].Add(pt.Y);
					// Weighted by the window, from the distance to the bin's centre over half its width.
					weightsInBins[i].Add(WindowWeighting(Math.Abs(pt.X - leftOfBins[i] - binWidth / 2.0) / (binWidth / 2.0), window));
				}
			}

			return valuesInBins.Select(i => new KeyValuePair<double, Measurement>(SampleAt[i.Key], Measurement.FromSamples(i.Value, weightsInBins[i.Key])))
				.ToDictionary();
		}

		private double WindowWeighting(double normalizedDistance, WindowType window)
		{
			switch (window)
			{
				case WindowType.BoxCar:
					return 1.0;
				// Equivalent to a stdDev of 0.33
				case WindowType.Gauss:
					// 0.2222 is 2 × 0.333², so this is a Gaussian with sigma 1/3 in normalized
					// distance.
					return Math.Exp(-normalizedDistance * normalizedDistance / 0.2222222222f);
				default:
					throw new ArgumentException("Weighting for that window undefined.");
			}
		}
	}
}
