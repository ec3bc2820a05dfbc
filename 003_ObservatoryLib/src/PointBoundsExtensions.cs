/*
 * Builds, merges, pads and repairs point bounds. The MinMax methods scan points to collect
 * physical and colour extremes while skipping nasty values, and Union folds several PointBounds
 * part by part. Buffer pads a range, and the Sanitize overloads widen flat ranges. ColorBounds is
 * the colour range the Sanitize overloads copy into so that colour ends become real-valued.
 */
using System.Collections.Generic;
using System.Linq;
namespace ObservatoryLib;

public class ColorBounds : Bounds<IColor>
{
	public ColorBounds() : base(null, null) { }
	public ColorBounds(double min, double max) : base(new RealColor(min), new RealColor(max)) { }
	public ColorBounds(Bounds<IColor> bounds) : base(bounds?.MinValue, bounds?.MaxValue) { }
	public ColorBounds(ColorBounds other) : base(other.MinValue, other.MaxValue) { }

	/// <summary>
	/// If either end is not a RealColor, null included, the whole range is replaced by (0, 1). A
	/// flat or inverted range is widened by 0.5 each way, so (0.3, 0.3) becomes (-0.2, 0.8). The
	/// widening is written onto this instance before a copy is returned, which is why the callers
	/// below sanitize a fresh ColorBounds.
	/// </summary>
	public ColorBounds Sanitize()
	{
		if (MinValue is not RealColor || MaxValue is not RealColor)
		{
			return new ColorBounds(0, 1);
		}
		if (MinValue.HasValue && MaxValue.HasValue && MinValue.Value >= MaxValue.Value)
		{
			MinValue = new RealColor(MinValue.Value - 0.5);
			MaxValue = new RealColor(MaxValue.Value + 0.5);
		}
		return new ColorBounds(this);
	}

	/// <summary>
	/// Both ends must be RealColor; otherwise the as-casts give null and reading Value throws. The
	/// real range then goes through the generic Sanitize, so a flat range gains width.
	/// </summary>
	public Bounds<Real> ToBounds()
	{
		var min = MinValue as RealColor;
		var max = MaxValue as RealColor;
		return new Bounds<Real>(
			(Real)min.Value,
			(Real)max.Value)
			.Sanitize();
	}
}

public static partial class PointBoundsExtensions
{
	/// <summary>
	/// Null bounds become an empty ColorBounds, and a missing end makes the range (0, 1). Each end
	/// is then sanitized against the other, the lower one downward and the upper one upward.
	/// </summary>
	public static Bounds<IColor> SanitizeExt(this Bounds<IColor> bounds)
	{
		if(bounds == null)
		{
			bounds = new ColorBounds();
		}
		IColor min;
		IColor max;
		if (bounds.MinValue == null || bounds.MaxValue == null)
		{
			min = new RealColor(0);
			max = new RealColor(1);
		}
		else
		{
			min = bounds.MinValue;
			max = bounds.MaxValue;
		}
		return new Bounds<IColor>(
			min.Sanitize(upDown: false, other: max),
			max.Sanitize(upDown: true, other: min));
	}

	public static PointBounds<TP, TV> Sanitize<TP, TV>(this PointBounds<TP, TV> bounds) where TP : IPoint<TP, TV> where TV : IV<TV>
	{
		// A null physical range becomes the range around default(TV) before it is sanitized. The
		// colour range is copied into a ColorBounds, so its Sanitize changes only the copy.
		var phys = (bounds.PhysicalBounds == null
			? new(default(TV), default(TV))
			: bounds.PhysicalBounds)
			.Sanitize();
		var color = (new ColorBounds(bounds.ColorBounds)).Sanitize();
		return new(phys, color);
	}

	/// <summary>
	/// Each axis is sanitized on its own, so a box that is flat only in Z gains width in Z while X
	/// and Y keep their extents. PhysicalBounds and both its ends must be non-null.
	/// </summary>
	public static PointBounds<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> Sanitize<TX, TY, TZ>(this PointBounds<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> bounds)
		where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
	{
		var phys = bounds.PhysicalBounds;
		var sanitizedX = new Bounds<TX>(phys.MinValue.X, phys.MaxValue.X).Sanitize();
		var sanitizedY = new Bounds<TY>(phys.MinValue.Y, phys.MaxValue.Y).Sanitize();
		var sanitizedZ = new Bounds<TZ>(phys.MinValue.Z, phys.MaxValue.Z).Sanitize();
		var sanitizedPhys = new V3<TX, TY, TZ>(
			sanitizedX.MinValue,
			sanitizedY.MinValue,
			sanitizedZ.MinValue
		);
		var maxSanitizedPhys = new V3<TX, TY, TZ>(
			sanitizedX.MaxValue,
			sanitizedY.MaxValue,
			sanitizedZ.MaxValue
		);
		var sanitizedColor = (new ColorBounds(bounds.ColorBounds)).Sanitize();
		return new(new(sanitizedPhys, maxSanitizedPhys), sanitizedColor);
	}

	public static PointBounds<Point2<TX, TY>, V2<TX, TY>> Sanitize<TX, TY>(this PointBounds<Point2<TX, TY>, V2<TX, TY>> bounds)
		where TX : IReal<TX> where TY : IReal<TY>
	{
		var phys = bounds.PhysicalBounds;
		var sanitizedX = new Bounds<TX>(phys.MinValue.X, phys.MaxValue.X).Sanitize();
		var sanitizedY = new Bounds<TY>(phys.MinValue.Y, phys.MaxValue.Y).Sanitize();
		var sanitizedPhys = new V2<TX, TY>(
			sanitizedX.MinValue,
			sanitizedY.MinValue
		);
		var maxSanitizedPhys = new V2<TX, TY>(
			sanitizedX.MaxValue,
			sanitizedY.MaxValue
		);
		var sanitizedColor = (new ColorBounds(bounds.ColorBounds)).Sanitize();
		return new(new(sanitizedPhys, maxSanitizedPhys), sanitizedColor);
	}

	public static PointBounds<TPoint, TVector> Union<TPoint, TVector>(params PointBounds<TPoint, TVector>[] bounds)
		where TPoint : IPoint<TPoint, TVector>
		where TVector : IV<TVector>
	{
		// Null entries are dropped first. If none remain, the method returns at once without
		// folding.
		bounds = bounds.Where(i => i != null).ToArray();
		if (bounds.Length == 0)
		{
			return new(null, null);
		}
		// Physical and colour parts are filtered separately, so an entry with a complete colour
		// range but no physical range still contributes its colour.
		var physBounds = bounds.Where(i => i.PhysicalBounds != null && i.PhysicalBounds.MinValue != null && i.PhysicalBounds.MaxValue != null);
		var colBounds = bounds.Where(i => i.ColorBounds != null && i.ColorBounds.MinValue != null && i.ColorBounds.MaxValue != null);
		Bounds<TVector> physRes;
		IColor colorMin;
		IColor colorMax;
		if (physBounds.Any())
		{
			// The first entry seeds both ends and is folded in again by the loops, which leaves
			// the result unchanged.
			var xMin = physBounds.First().PhysicalBounds.MinValue;
			var xMax = physBounds.First().PhysicalBounds.MaxValue;
			foreach (TVector i in physBounds.Select(i => i.PhysicalBounds.MinValue))
			{
				xMin = xMin.Min(i);
			}
			foreach (TVector i in physBounds.Select(i => i.PhysicalBounds.MaxValue))
			{
				xMax = xMax.Max(i);
			}
			physRes = new(xMin, xMax);
		}
		else
		{
			physRes = null;
		}

		if (colBounds.Any())
		{
			colorMin = colBounds.First().ColorBounds.MinValue;
			colorMax = colBounds.First().ColorBounds.MaxValue;
			foreach (IColor i in colBounds.Select(i => i.ColorBounds.MinValue))
			{
				colorMin = colorMin.Min(i);
			}
			foreach (IColor i in colBounds.Select(i => i.ColorBounds.MaxValue))
			{
				colorMax = colorMax.Max(i);
			}
		}
		else
		{
			// With no complete colour range, both colour ends become black: a flat colour range
			// rather than null.
			colorMin = new RealColor(Colors.Black);
			colorMax = new RealColor(Colors.Black);
		}
		return new(physRes, new Bounds<IColor>(colorMin, colorMax));
	}
	public static PointBounds<TPoint, TVector> Union<TPoint, TVector>(this IEnumerable<PointBounds<TPoint, TVector>> bounds)
		where TPoint : IPoint<TPoint, TVector>
		where TVector : IV<TVector>
	{
		return Union(bounds.ToArray());
	}

	/// <summary>
	/// Null input gives null. Each physical end is moved by FracToOther, using the opposite end and
	/// the negated amount (default 0.02). The colour part uses its own Buffer, and a null part
	/// stays null.
	/// </summary>
	public static PointBounds<TPoint, TVector> Buffer<TPoint, TVector>(this PointBounds<TPoint, TVector> bounds, double amount = 0.02) where TPoint : IPoint<TPoint, TVector> where TVector : IV<TVector>
	{
		if (bounds == null)
		{
			return null;
		}
		Bounds<TVector> physical = null;
		if (bounds.PhysicalBounds != null)
		{
			var newMin = bounds.Min.FracToOther(bounds.Max, -amount);
			var newMax = bounds.Max.FracToOther(bounds.Min, -amount);
			physical = new(newMin, newMax);
		}
		Bounds<IColor> color = null;
		if (bounds.ColorBounds != null)
		{
			color = bounds.ColorBounds.Buffer(amount);
		}
		return new(physical, color);
	}

	public static PointBounds<TPoint, TVector> MinMax<TPoint, TVector>(this IEnumerable<TPoint> points)
		where TPoint : IPoint<TPoint, TVector>
		where TVector : IV<TVector>
	{
		// Points are enumerated twice, once for positions and once for colours, so the source must
		// be re-enumerable.
		var bounds = Bounds<TVector>.FromValues(points.Select(i => i.Point));
		var colorBounds = Bounds<IColor>.FromValues(points.Select(i => i.Color));
		return new(bounds, colorBounds);
	}

	public static PointBounds<TPoint, TVector> MinMax3<TPoint, TVector>(this IEnumerable<TPoint> points)
		where TPoint : IPoint<TPoint, TVector>
		where TVector : IV<TVector>
	{
		// Only the first point that is not nasty decides the path. If it is a Point3 of Real, all
		// points go to MinMaxReal3. Otherwise, and also when the input is empty or all nasty,
		// MinMax2 runs.
		foreach(var p in points)
		{
			if(p.IsNasty())
			{
				continue;
			}
			if(p is not Point3<Real, Real, Real>)
			{
				break;
			}
			return MinMaxReal3(points.Select(i => i as Point3<Real, Real, Real>)) as PointBounds<TPoint, TVector>;
		}
		return MinMax2<TPoint, TVector>(points);
	}

	public static PointBounds<Point3<Real, Real, Real>, V3<Real, Real, Real>> MinMaxReal3(this IEnumerable<Point3<Real, Real, Real>> points)
	{
		// The minima start at double.MaxValue and the maxima at double.MinValue, so the first
		// accepted point replaces both. With no accepted point, the physical range comes out
		// inverted instead of null.
		var minX = double.MaxValue;
		var minY = double.MaxValue;
		var minZ = double.MaxValue;
		var maxX = double.MinValue;
		var maxY = double.MinValue;
		var maxZ = double.MinValue;
		IColor colorMin = null;
		IColor colorMax = null;
		var colInit = false;

		foreach (var v in points)
		{
			var p = v.Point;
			var c = v.Color;
			var (x, y, z) = (p.X.Value, p.Y.Value, p.Z.Value);
			// A point with any coordinate failing ObsMath.IsOK is left out of the physical range,
			// but its colour is still counted below.
			if (ObsMath.IsOK(x) && ObsMath.IsOK(y) && ObsMath.IsOK(z))
			{
				if (x < minX)
				{
					minX = x;
				}
				if (y < minY)
				{
					minY = y;
				}
				if (z < minZ)
				{
					minZ = z;
				}
				if (x > maxX)
				{
					maxX = x;
				}
				if (y > maxY)
				{
					maxY = y;
				}
				if (z > maxZ)
				{
					maxZ = z;
				}
			}
			if(c.IsNasty())
			{
				continue;
			}
			// colInit records that a usable colour has seeded both colour ends. If no colour is
			// usable, the colour part of the result is null.
			if(!colInit)
			{
				colInit = true;
				colorMin = c;
				colorMax = c;
			}
			else
			{
				colorMin = colorMin.Min(c);
				colorMax = colorMax.Max(c);
			}
		}

		return new(
			new(
				new V3<Real, Real, Real>(
					minX, minY, minZ),
				new V3<Real, Real, Real>(
					maxX, maxY, maxZ)),
			colInit
			? new(colorMin, colorMax)
			: null);
	}

	public static PointBounds<TPoint, TVector> MinMax2<TPoint, TVector>(this IEnumerable<TPoint> points)
		where TPoint : IPoint<TPoint, TVector>
		where TVector : IV<TVector>
	{
		// Works for any point type through the vectors' own Min and Max. Position and colour are
		// seeded and skipped independently, and a part that never sees a non-nasty value is null
		// in the result.
		Bounds<TVector> physicalBounds = null;
		Bounds<IColor> colorBounds = null;
		var checkPhysical = false;
		var checkColor = false;

		TVector currentMin = default;
		TVector currentMax = default;
		IColor curColorMin = null;
		IColor curColorMax = null;

		foreach (var p in points)
		{
			var v = p.Point;
			var c = p.Color;
			if (!v.IsNasty())
			{
				if (!checkPhysical)
				{
					checkPhysical = true;
					currentMin = v;
					currentMax = v;
				}
				else
				{
					currentMin = currentMin.Min(v);
					currentMax = currentMax.Max(v);
				}
			}
			if (!c.IsNasty())
			{
				if (!checkColor)
				{
					checkColor = true;
					curColorMin = c;
					curColorMax = c;
				}
				else
				{
					curColorMin = curColorMin.Min(c);
					curColorMax = curColorMax.Max(c);
				}
			}
		}
		if (checkPhysical)
		{
			physicalBounds = new(currentMin, currentMax);
		}
		if (checkColor)
		{
			colorBounds = new(curColorMin, curColorMax);
		}
		return new(physicalBounds, colorBounds);
	}

	public static Bounds<TV> MinMax<TV>(this IEnumerable<TV> verts)
		where TV : IVal<TV>
	{
		return Bounds<TV>.FromValues(verts);
	}
}
