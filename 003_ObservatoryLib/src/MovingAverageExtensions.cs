/*
 * Helpers for trend settings. The TrendType predicates tell median from average and std-dev from
 * std-error, and next/previous stepping cycles through six states. TrendBinSpec lays out equally
 * spaced bins over an x range. BinEdges produces the EndPoints that Measurements uses to bin raw
 * points through Trend.BinValues, pairing each bin with its Measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
	public static class MovingAverageExtensions
	{
		/// <summary>
		/// True only for the three median variants.
		/// </summary>
		public static bool IsMedian(this TrendType state)
		{
			return state == TrendType.MedianOnly || state == TrendType.MedianWithStdDev ||
				state == TrendType.MedianWithStdError;
		}
		public static bool IsStdDev(this TrendType state)
		{
			return state == TrendType.MedianWithStdDev || state == TrendType.AverageWithStdDev;
		}
		public static bool IsStdError(this TrendType state)
		{
			return state == TrendType.MedianWithStdError || state == TrendType.AverageWithStdError;
		}
		/// <summary>
		/// Cycles AverageWithStdDev, AverageWithStdError, AverageOnly, MedianWithStdDev,
		/// MedianWithStdError, MedianOnly, then back to AverageWithStdDev. Any other value throws.
		/// </summary>
		public static TrendType GetNextState(this TrendType state)
		{
			if (state == TrendType.AverageWithStdDev)
			{
				return TrendType.AverageWithStdError;
			}
			if (state == TrendType.AverageWithStdError)
			{
				return TrendType.AverageOnly;
			}
			if (state == TrendType.AverageOnly)
			{
				return TrendType.MedianWithStdDev;
			}
			if (state == TrendType.MedianWithStdDev)
			{
				return TrendType.MedianWithStdError;
			}
			if (state == TrendType.MedianWithStdError)
			{
				return TrendType.MedianOnly;
			}
			if (state == TrendType.MedianOnly)
			{
				return TrendType.AverageWithStdDev;
			}
			throw new ArgumentException("Next movement state not specified...");
		}
		/// <summary>
		/// The exact reverse of GetNextState, so applying one after the other returns the starting
		/// state. Other values throw with the same message.
		/// </summary>
		public static TrendType GetPreviousState(this TrendType state)
		{
			if (state == TrendType.AverageWithStdDev)
			{
				return TrendType.MedianOnly;
			}
			if (state == TrendType.AverageWithStdError)
			{
				return TrendType.AverageWithStdDev;
			}
			if (state == TrendType.AverageOnly)
			{
				return TrendType.AverageWithStdError;
			}
			if (state == TrendType.MedianWithStdDev)
			{
				return TrendType.AverageOnly;
			}
			if (state == TrendType.MedianWithStdError)
			{
				return TrendType.MedianWithStdDev;
			}
			if (state == TrendType.MedianOnly)
			{
				return TrendType.MedianWithStdError;
			}
			throw new ArgumentException("Next movement state not specified...");
		}
	}

	public struct TrendBinSpec
	{
		public double MinValue;
		public double MaxValue;
		public double OverlapFactor;
		public double BinSpacing;
		/// <summary>
		/// An overlap factor of 1 makes bins abut, and a factor above 1 makes them overlap. For
		/// example, spacing 2 with factor 1.5 gives width 3.
		/// </summary>
		public double BinWidth => BinSpacing * OverlapFactor;

		public TrendBinSpec(double min, double max, double spacing, double overlapFactor)
		{
			MinValue = min;
			MaxValue = max;
			BinSpacing = spacing;
			OverlapFactor = overlapFactor;
		}

		public static TrendBinSpec DefaultFromValues(Vector2d[] values)
		{
			// Empty input falls back to the range 0 to 1.
			var min = 0.0;
			var max = 1.0;
			if (values.Length != 0)
			{
				min = values.Min(i => i.X);
				max = values.Max(i => i.X);
			}

			var numBins = BinSpec.DefaultNumberOfBins(values.Length);
			var binSpacing = (max - min) / numBins;
			// Overlap factor 1, so default bins abut.
			return new TrendBinSpec(min, max, binSpacing, 1);
		}

		public EndPoints[] BinEdges()
		{
			var overlap = BinWidth * 0.5;
			// The extra half spacing lets a partial range at the top still get a bin. For example,
			// min 0, max 9.5, spacing 2 and factor 1 give centres 1, 3, 5, 7 and 9, and the last
			// bin (8, 10) covers 9.5. Without the extra half spacing, the last centre would be 7.
			var samples = ObsMath.RegularSpacing(MinValue + overlap, MaxValue - overlap + 0.5 * BinSpacing, BinSpacing).ToArray();
			if (samples.Length == 0)
			{
				// If no centre fits, one bin centred on the range midpoint is used, still BinWidth
				// wide.
				samples = new[] { (MinValue + MaxValue) * 0.5 };
			}

			var rst = new EndPoints[samples.Length];
			for (int i = 0; i < samples.Length; i++)
			{
				rst[i] = new EndPoints(samples[i] - overlap, samples[i] + overlap);
			}
			// An outer edge that misses MinValue or MaxValue only by rounding is put on it, so a
			// point there is counted.
			var last = samples.Length - 1;
			if (Math.Abs(rst[0].Min - MinValue) <= 1e-9 * BinSpacing) { rst[0].Min = MinValue; }
			if (Math.Abs(rst[last].Max - MaxValue) <= 1e-9 * BinSpacing) { rst[last].Max = MaxValue; }
			// Abutting bins share one edge, not two that differ by rounding, so a point on it is
			// counted once.
			for (int i = 0; i < last; i++)
			{
				if (Math.Abs(rst[i].Max - rst[i + 1].Min) <= 1e-9 * BinSpacing) { rst[i].Max = rst[i + 1].Min; }
			}

			return rst;
		}

		public Dictionary<EndPoints, Measurement> Measurements(Vector2d[] raw)
		{
			var bins = BinEdges();
			var results = Trend<Real, Real>.BinValues(raw, bins);
			var rst = new Dictionary<EndPoints, Measurement>();
			for (int i = 0; i < bins.Length; i++)
			{
				// Bins and results are paired by index. Dictionary.Add throws if two bins have
				// identical edges.
				rst.Add(bins[i], results[i]);
			}
			return rst;
		}
	}
	public struct EndPoints
	{
		public double Min;
		public double Max;
		public EndPoints(double min, double max)
		{
			Min = min;
			Max = max;
		}
		public double Center => (Min + Max) * 0.5;
	}
}
