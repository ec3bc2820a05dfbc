/*
 * Six values in which value / 3 matches TrendAggregation and value % 3 matches
 * TrendVarianceIndication. For example, MedianWithStdError = 5 gives 1, which is Median, and 2,
 * which is StdError.
 */
namespace ObservatoryLib;

public enum TrendType
{
    AverageOnly,

    AverageWithStdDev,

    AverageWithStdError,


    MedianOnly,

    MedianWithStdDev,

    MedianWithStdError
}
