/*
 * Easing curves: logistic, its second half, linear, or a randomized logistic. Logistic is the
 * default.
 */
namespace ObservatoryLib;

public enum TweenType
{
    Logistic,

    LogisticSecondHalf,

    Linear,

    RandomizedLogisticStandard
}
