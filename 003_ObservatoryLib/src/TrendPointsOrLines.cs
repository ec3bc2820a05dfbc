/*
 * Whether a trend draws points, lines, both, or neither. Neither = 0 is the default.
 */
namespace ObservatoryLib;

public enum TrendPointsOrLines
{
    Neither,

    Points,

    Lines,

    Both
}
