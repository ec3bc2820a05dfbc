using System;

namespace ObservatoryLib
{
    /// <summary>
    /// Easing curves for the TweenType members. Each maps the elapsed fraction 0..1 onto the
    /// travelled fraction, starting at 0 and ending at 1.
    /// </summary>
    public static class TweenFunctions
    {
        /// <summary>
        /// Steepness of the logistic S-curve: it spans logistic(-Steepness/2) to
        /// logistic(Steepness/2), rescaled to 0..1.
        /// </summary>
        private const double Steepness = 10;

        private static readonly Random _Random = new Random();

        /// <summary>
        /// The curve for a TweenType. RandomizedLogisticStandard draws its steepness once per
        /// call, between half and one and a half times the standard steepness.
        /// </summary>
        internal static Func<double, double> ForType(TweenType type)
        {
            switch (type)
            {
                case TweenType.Linear:
                    return Linear;
                case TweenType.LogisticSecondHalf:
                    return LogisticSecondHalf;
                case TweenType.RandomizedLogisticStandard:
                    double k;
                    lock (_Random)
                    {
                        k = Steepness * (0.5 + _Random.NextDouble());
                    }
                    return v => Logistic(v, k);
                default:
                    return Logistic;
            }
        }

        public static double Linear(double v)
        {
            return v;
        }

        /// <summary>
        /// Slow start, fast middle, slow end.
        /// </summary>
        public static double Logistic(double v)
        {
            return Logistic(v, Steepness);
        }

        /// <summary>
        /// The second half of the logistic curve: starts at full speed and eases into the end,
        /// so a move answers at once.
        /// </summary>
        public static double LogisticSecondHalf(double v)
        {
            return 2 * Logistic(0.5 + v / 2) - 1;
        }

        private static double Logistic(double v, double steepness)
        {
            double low = Sigmoid(-steepness / 2);
            double high = Sigmoid(steepness / 2);
            return (Sigmoid(steepness * (v - 0.5)) - low) / (high - low);
        }

        private static double Sigmoid(double x)
        {
            return 1 / (1 + Math.Exp(-x));
        }
    }
}
