/*
 * Pairs a physical min/max range with a colour range for a set of points. Either part may be null,
 * and merging uses the PointBoundsExtensions.Union fold, which combines the two parts separately.
 */
using System.Collections.Generic;
using System.Linq;
namespace ObservatoryLib;

public class PointBounds<TPoint, TVector>
	where TPoint : IPoint<TPoint, TVector>
	where TVector : IV<TVector>
{
	public Bounds<TVector> PhysicalBounds;
	public Bounds<IColor> ColorBounds;

	public PointBounds(Bounds<TVector> physicalBounds, Bounds<IColor> colorBounds)
	{
		PhysicalBounds = physicalBounds;
		ColorBounds = colorBounds;
	}

	/// <summary>
	/// Min and Max read straight through PhysicalBounds, so they throw when it is null.
	/// </summary>
	public TVector Min => PhysicalBounds.MinValue;
	public TVector Max => PhysicalBounds.MaxValue;
	public PointBounds() : this(default(TVector), default(TVector), null, null) { }
	public PointBounds(Bounds<TVector> physical) : this(physical, new Bounds<IColor>()) { }
	public PointBounds(TVector min, TVector max) : this(min, max, null, null) { }
	public PointBounds(TVector min, TVector max, IColor colorMin, IColor colorMax) :
		this(new Bounds<TVector>(min, max), new Bounds<IColor>(colorMin, colorMax))
	{ }

	public PointBounds<TPoint, TVector> UnionWith(IEnumerable<PointBounds<TPoint, TVector>> others)
	{
		var l = others.ToList();
		// The receiver is added after the others; the order does not change a min/max fold.
		l.Add(this);
		return l.Union();
	}

	public override string ToString()
	{
		return $"Phys: {PhysicalBounds}" + $" | Color: {ColorBounds}";
	}
}
