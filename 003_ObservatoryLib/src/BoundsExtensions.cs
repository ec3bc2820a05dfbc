/*
 * Computes and merges min/max ranges over generic values. The core Union folds a sequence of
 * Bounds using each value type's Min and Max. The set-typed overloads apply that fold to each
 * component separately (X, Y, Z and, for the C sets, C). The params overloads only gather their
 * arguments into one sequence and pass it to the sequence overloads. Sanitize gives a flat range a
 * width.
 */
using System.Collections.Generic;
using System.Linq;
namespace ObservatoryLib;

public static class BoundsExtensions
{
	/// <summary>
	/// Width of a real range as max minus min: bounds (2, 7) give 5. Both ends must be non-null.
	/// </summary>
	public static double Range(this Bounds<Real> bounds) => bounds.MaxValue.Value - bounds.MinValue.Value;

	/// <summary>
	/// Repairs an empty range: when both ends are equal, each is moved one epsilon outward
	/// through IVal.Sanitize, so the range has a width. Null bounds (Union of nothing) become the
	/// range around default(TV); bounds with a missing end are returned as they are.
	/// </summary>
	public static Bounds<TV> Sanitize<TV>(this Bounds<TV> bounds) where TV : IVal<TV>
	{
		if (bounds == null)
			bounds = new Bounds<TV>(default(TV), default(TV));
		if (bounds.MinValue == null || bounds.MaxValue == null)
			return bounds;
		return new Bounds<TV>(
			bounds.MinValue.Sanitize(upDown: false, other: bounds.MaxValue),
			bounds.MaxValue.Sanitize(upDown: true, other: bounds.MinValue));
	}

	public static Bounds<TVector> Union<TVector>(this IEnumerable<Bounds<TVector>> bounds, params Bounds<TVector>[] others) where TVector : IVal<TVector> =>
		bounds.Concat(others).Union();

	public static Bounds<TVector> Union<TVector>(this IEnumerable<Bounds<TVector>> bounds) where TVector : IVal<TVector>
	{
		// Null bounds and bounds with a missing end are dropped, so they never affect the result.
		// The filtered sequence is lazy and is walked three times below (Count, First, Skip), so
		// the source must be re-enumerable.
		bounds = bounds.Where(i => i != null && i.MinValue != null && i.MaxValue != null);
		if (bounds.Count() == 0)
		{
			// No usable input yields null rather than an empty Bounds, so callers must handle
			// null; Sanitize accepts it.
			return null;
		}
		var res = bounds.First();
		var xMin = res.MinValue;
		var xMax = res.MaxValue;
		// The first bounds seeds both ends, and each later one can only lower the minimum or raise
		// the maximum: (1, 5) and (3, 9) give (1, 9).
		foreach (var i in bounds.Skip(1))
		{
			xMin = xMin.Min(i.MinValue);
			xMax = xMax.Max(i.MaxValue);
		}
		return new(xMin, xMax);
	}

	public static D3CSet<Bounds<V3<TX, TY, TZ>>> Union<TX, TY, TZ>(this IEnumerable<D3CSet<Bounds<V3<TX, TY, TZ>>>> bounds)
		where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
	{
		// A component for which no input has both ends becomes null in the result, while the other
		// components still merge.
		return new(new[] {
			Union(bounds.Select(i => i.X)),
			Union(bounds.Select(i => i.Y)),
			Union(bounds.Select(i => i.Z)),
			Union(bounds.Select(i => i.C))});
	}

	public static D2CSet<Bounds<V2<TX, TY>>> Union<TX, TY>(this IEnumerable<D2CSet<Bounds<V2<TX, TY>>>> bounds)
		where TX : IReal<TX> where TY : IReal<TY>
	{
		return new(new[] {
			Union(bounds.Select(i => i.X)),
			Union(bounds.Select(i => i.Y)),
			Union(bounds.Select(i => i.C))});
	}

	public static D3CSet<Bounds<V3<TX, TY, TZ>>> Union<TX, TY, TZ>(this D3CSet<Bounds<V3<TX, TY, TZ>>> bounds, params D3CSet<Bounds<V3<TX, TY, TZ>>>[] more)
		where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ> => new List<D3CSet<Bounds<V3<TX, TY, TZ>>>> { bounds }.Concat(more).Union();

	public static D2CSet<Bounds<V2<TX, TY>>> Union<TX, TY>(this D2CSet<Bounds<V2<TX, TY>>> bounds, params D2CSet<Bounds<V2<TX, TY>>>[] more)
		where TX : IReal<TX> where TY : IReal<TY> => new List<D2CSet<Bounds<V2<TX, TY>>>> { bounds }.Concat(more).Union();

	public static D3Set<Bounds<V3<TX, TY, TZ>>> Union<TX, TY, TZ>(this IEnumerable<D3Set<Bounds<V3<TX, TY, TZ>>>> bounds)
		where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
	{
		return new(new[] {
			Union(bounds.Select(i => i.X)),
			Union(bounds.Select(i => i.Y)),
			Union(bounds.Select(i => i.Z))});
	}

	public static D2Set<Bounds<V2<TX, TY>>> Union<TX, TY>(this IEnumerable<D2Set<Bounds<V2<TX, TY>>>> bounds)
		where TX : IReal<TX> where TY : IReal<TY>

	{
		return new(new[] {
			Union(bounds.Select(i => i.X)),
			Union(bounds.Select(i => i.Y))});
	}
	public static D3Set<Bounds<V3<TX, TY, TZ>>> Union<TX, TY, TZ>(this D3Set<Bounds<V3<TX, TY, TZ>>> bounds, params D3Set<Bounds<V3<TX, TY, TZ>>>[] more)
		where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ> =>
		new List<D3Set<Bounds<V3<TX, TY, TZ>>>> { bounds }.Concat(more).Union();


	public static D2Set<Bounds<V2<TX, TY>>> Union<TX, TY>(this D2Set<Bounds<V2<TX, TY>>> bounds, params D2Set<Bounds<V2<TX, TY>>>[] more)
		where TX : IReal<TX> where TY : IReal<TY> =>
		new List<D2Set<Bounds<V2<TX, TY>>>> { bounds }.Concat(more).Union();
}
