/*
 * Statistic a trend aggregates with: Mean, which is the default, or Median.
 */
namespace ObservatoryLib;

public enum TrendAggregation
{
    Mean,

    Median
}
