/*
 * Holds a closed range of IVal values and derives points inside or just outside it by
 * interpolating between the two ends with FracToOther. FromValues builds the tightest range over a
 * sequence, skipping nulls and values flagged by IsNasty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib {



	public class Bounds<TV> where TV : IVal<TV> {
		public TV MinValue { get; protected set; }
		public TV MaxValue { get; protected set; }
		public TV Center { get { return MinValue.FracToOther(MaxValue, 0.5); } }


		public bool ValueEquals(Bounds<TV> other) {
			if (other == null) { return false; }
			return other.MinValue.ValueEquals(MinValue) && other.MaxValue.ValueEquals(MaxValue);
		}

		/// <summary>
		/// Leaves both ends at default(TV); only a derived class can set them later, through the
		/// protected setters.
		/// </summary>
		public Bounds() { }
		public Bounds(TV min, TV max) {
			MinValue = min;
			MaxValue = max;
		}

		/// <summary>
		/// Widens the range by the amount fraction of its span on each side, so [0, 10] with 0.02
		/// becomes [-0.2, 10.2].
		/// </summary>
		public Bounds<TV> Buffer(double amount = 0.02) {
			var newMin = MinValue.FracToOther(MaxValue, -amount);
			var newMax = MaxValue.FracToOther(MinValue, -amount);
			return new Bounds<TV>(newMin, newMax);
		}

		/// <summary>
		/// Returns null, not an empty range, when no usable value remains, so callers must check
		/// the result.
		/// </summary>
		public static Bounds<TV> FromValues(IEnumerable<TV> values) {
			var filtered = values.Where(i => i != null && !i.IsNasty()).ToList();
			if (filtered.Count == 0) { return null; }
			var min = filtered[0];
			var max = filtered[0];
			for(int i = 0; i < filtered.Count; i++) {
				min = min.Min(filtered[i]);
				max = max.Max(filtered[i]);
			}
			return new Bounds<TV>(min, max);
		}

		public TV ValueAtFraction(double value) {
			return MinValue.FracToOther(MaxValue, value);
		}
	}
}
