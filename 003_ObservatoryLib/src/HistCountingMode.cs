/*
 * Ways to express histogram bin counts: literal counts, fractions or percents.
 */
namespace ObservatoryLib
{
    public enum HistCountingMode { Literal, Fraction, FractionOfTotal, Percent, PercentOfTotal }
}
