/*
 * Counts values into equal-width bins and describes those bins. BinSpec fixes bins by a zero point
 * and width, so bin k covers [ZeroPoint + k*BinWidth, ZeroPoint + (k+1)*BinWidth), and limits them
 * to MinValue and MaxValue. UserBinSpec lets any of those four numbers override an automatic spec.
 * BinnedValues.Calculate places each value into the spec's bins or into below and above tallies,
 * and Accumulate adds two results with identical edges.
 */
using System;
using System.Linq;

namespace ObservatoryLib
{
    public struct BinnedValues
    {
        public readonly double[] EndPoints;
        public readonly double[] Counts;
        public readonly double NumBelow;
        public readonly double NumAbove;

        /// <summary>
        /// Includes the out-of-range tallies, rounded because counts are doubles.
        /// </summary>
        public int NumPoints
        {
            get
            {
                return (int)Math.Round(Counts.Sum() + NumBelow + NumAbove);
            }
        }

        public int NumBins { get => Counts.Length; }

        public BinnedValues(double[] endPoints, double[] counts, double numBelow, double numAbove)
        {
            EndPoints = endPoints;
            Counts = counts;
            NumBelow = numBelow;
            NumAbove = numAbove;
        }


        public static BinnedValues Empty(BinSpec spec)
        {
            return Calculate(new double[0], spec);
        }

        /// <summary>
        /// Returns a new result and leaves both inputs unchanged; edges must match exactly, with no
        /// tolerance.
        /// </summary>
        public BinnedValues Accumulate(BinnedValues other)
        {
            if (other.Counts.Length != Counts.Length)
            {
                throw new Exception("Cannot add mismatched binned values");
            }

            for (int i=0; i<EndPoints.Length; i++)
            {
                if (EndPoints[i] != other.EndPoints[i])
                {
                    throw new Exception("Cannot add mismatched binned values");
                }
            }

            double[] newEnd = new double[EndPoints.Length];
            Array.Copy(EndPoints, newEnd, EndPoints.Length);
            double[] newCounts = new double[Counts.Length];

            for (int i=0; i<Counts.Length; i++)
            {
                newCounts[i] = Counts[i] + other.Counts[i];
            }

            double newNumBelow = (NumBelow + other.NumBelow);
            double newNumAbove = (NumAbove + other.NumAbove);

            return new BinnedValues(newEnd, newCounts, newNumBelow, newNumAbove);
        }

        public static BinnedValues Calculate(double[] values, BinSpec spec)
        {
            
            // Bin indices are absolute multiples of BinWidth from ZeroPoint, so they are shifted
            // by the index of MinValue to start at zero.
            int firstBin = spec.GetIndex(spec.MinValue);
            double[] counts = new double[spec.NumberOfBins()];

            int lower = 0;
            int upper = 0;

            for (int i=0; i<values.Length; i++)
            {
               
                // The range is half-open: a value equal to MaxValue counts as above, while one
                // equal to MinValue is binned.
                if (values[i] >= spec.MaxValue)
                {
                    upper++;
                    continue;
                }
                else if (values[i] < spec.MinValue)
                {
                    lower++;
                    continue;
                }

                // With ZeroPoint 0, BinWidth 10, MinValue 5 and MaxValue 35, firstBin is 0 and
                // there are 4 bins. The value 12 lands in bin 1, while 35 goes to upper.
                int bin = spec.GetIndex(values[i]);
                bin -= firstBin;
                counts[bin] = counts[bin] + 1;
            }

            return new BinnedValues(spec.EndPoints(), counts, lower, upper);
        }
    }

    public class UserBinSpec
    {
        /// <summary>
        /// Fallback spec; each property below uses the user value when set and this spec's value
        /// otherwise.
        /// </summary>
        public BinSpec Auto;
        public double? UserZeroPoint;
        public double? UserBinWidth;
        public double? UserMinValue;
        public double? UserMaxValue;

        public double ZeroPoint
        {
            get
            {
                if (UserZeroPoint != null)
                {
                    return UserZeroPoint.Value;
                }
                return Auto.ZeroPoint;
            }
        }

        public double BinWidth
        {
            get
            {
                if (UserBinWidth != null)
                {
                    return UserBinWidth.Value;
                }
                return Auto.BinWidth;
            }
        }

        public double MinValue
        {
            get
            {
                if (UserMinValue != null)
                {
                    return UserMinValue.Value;
                }
                return Auto.MinValue;
            }
        }

        public double MaxValue
        {
            get
            {
                if (UserMaxValue != null)
                {
                    return UserMaxValue.Value;
                }
                return Auto.MaxValue;
            }
        }

        /// <summary>
        /// Freezes the current overrides into a new struct value; later changes to this object do
        /// not affect it.
        /// </summary>
        public BinSpec Value()
        {
            return new BinSpec(ZeroPoint, BinWidth, MinValue, MaxValue);
        }
    }


    public struct BinSpec
    {
        public double ZeroPoint;
        public double BinWidth;
        public double MinValue;
        public double MaxValue;

        public const double MaxFracTolerance = 0.000001;

        public BinSpec(double zeroPoint, double binWidth, double minValue, double maxValue)
        {
            ZeroPoint = zeroPoint;
            BinWidth = binWidth;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        static int _MaxDefaultNumberOfBins = 100;

        /// <summary>
        /// Counts bins from the one holding MinValue through the one holding MaxValue, at least
        /// two. MinValue 5 and MaxValue 8 with width 10 share bin 0 and still give 2.
        /// </summary>
        public int NumberOfBins()
        {
            int numNatural = GetIndex(MaxValue) - GetIndex(MinValue) + 1;
            return Math.Max(2, numNatural);
        }

        /// <summary>
        /// With ZeroPoint 0, BinWidth 10, MinValue 5 and MaxValue 35, low is 0 and the top is 0 +
        /// max(4, 0 + 4) * 10 = 40. Five edges are requested from 0 to 40.
        /// </summary>
        public double[] EndPoints()
        {
            int lowIndex = GetIndex(MinValue, ZeroPoint, BinWidth);
            double low = ZeroPoint + lowIndex * BinWidth;
            int atMostIndex = GetIndex(MaxValue, ZeroPoint, BinWidth);
            // The top edge is the end of the bin that holds MaxValue, or of the second bin if that is
            // later, so the edges can extend past MaxValue.
            double atMostHigh = (ZeroPoint + Math.Max(atMostIndex + 1, lowIndex + NumberOfBins()) * BinWidth);

            return ObsMath.Linspace(low, atMostHigh, NumberOfBins() + 1).ToArray();
        }

        public static int GetIndex(double value, double zeroPoint, double binWidth)
        {
            // Floor, not truncation, so negative offsets go to the lower bin: -0.5 with width 1
            // gives index -1.
            return (int)Math.Floor((value - zeroPoint) / binWidth);
        }

        public int GetIndex(double value)
        {
            return GetIndex(value, ZeroPoint, BinWidth);
        }

        /// <summary>
        /// Square-root rule clamped to 1..100: 50 values give ceil(7.07) = 8 bins, 0 values give 1,
        /// and 20000 give 100.
        /// </summary>
        public static int DefaultNumberOfBins(int count)
        {
            int numberBins = (int)Math.Ceiling(Math.Sqrt(count));
            if (numberBins == 0)
            {
                numberBins++;
            }

            if (numberBins > _MaxDefaultNumberOfBins)
            {
                numberBins = _MaxDefaultNumberOfBins;
            }

            return numberBins;
        }
    }
}
