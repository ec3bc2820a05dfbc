/*
 * The per-value operations that generic plotting code relies on: min and max, interpolation by a
 * fraction, stepping by an epsilon, equality, and the IsNasty and Sanitize checks.
 */
namespace ObservatoryLib;

public interface IVal<TV>
{
    TV Min(TV other);

    TV Max(TV other);

    TV FracToOther(TV other, double frac);

    TV IncrementEpsilon(bool upDown);

    bool ValueEquals(TV other);

    TV Sanitize(bool upDown, TV other);

    bool IsNasty();
}
