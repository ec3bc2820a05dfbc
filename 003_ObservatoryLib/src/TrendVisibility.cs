/*
 * Which of the source data and the trend are shown. Hide = 0 is the default.
 */
namespace ObservatoryLib;

public enum TrendVisibility
{
    Hide,

    SourceOnly,

    TrendOnly,

    SourceAndTrend
}
