using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Represents a measurement derived from a series of samples.
    /// </summary>
    public struct Measurement
    {
        public double? value;
        public double? median;
        public double? standardDeviation;
        public double? standardError;
        public int numberOfSamples;

        /// <summary>
        /// Constructs a new measurement.
        /// </summary>
        /// <param name="value">The mean value of the measurement</param>
        /// <param name="median">The median.</param>
        /// <param name="standardDeviation">The standard deviation.</param>
        /// <param name="standardError">The standard error.</param>
        /// <param name="numberOfSamples">The number of samples.</param>
        public Measurement(double? value, double? median, double? standardDeviation, double? standardError, int numberOfSamples)
        {
            this.value = value;
            this.median = median;
            this.standardDeviation = standardDeviation;
            this.standardError = standardError;
            this.numberOfSamples = numberOfSamples;
        }

        /// <summary>
        /// Constructs a measurement from a series of samples.
        /// </summary>
        /// <param name="yvalues">The series of samples.</param>
        /// <returns></returns>
        public static Measurement FromSamples(List<double> yvalues)
        {
            // Every sample gets weight 1, which gives the plain mean.
            return FromSamples(yvalues,yvalues.Select(i => 1.0).ToList());
        }
        public static Measurement FromSamples(List<double> yvalues, List<double> weights)
        {
            int n = yvalues.Count;

            // With no samples every statistic is null; with one the spread is undefined, so only
            // mean and median are set.
            if (n == 0) return new Measurement(null, null, null, null, 0);
            if (n == 1) return new Measurement(yvalues[0], yvalues[0], null, null, 1);

            double sum = 0, sumOfWeights = 0;
            for (int i = 0; i < yvalues.Count; i++)
            {
                // weights must be at least as long as yvalues; any extra weights are ignored.
                sum += yvalues[i] * weights[i];
                sumOfWeights += weights[i];
            }
            // Zero total weight would make the mean a division by zero.
            if (sumOfWeights == 0) throw new Exception("Weights must not sum to zero.");
            double mean = sum / sumOfWeights;

            double sqrSum = 0;
            for (int i = 0; i < yvalues.Count; i++)
            {
                double tmp = yvalues[i] - mean;
                sqrSum += tmp * tmp * weights[i];
            }

            // Divides by n - 1 using the sample count, not the weight sum; samples 1 and 3 with
            // weight 1 give mean 2 and sdev sqrt(2).
            double sdev = Math.Sqrt(sqrSum / (n - 1));

            // The median ignores the weights; the standard error divides by sqrt(n), so the
            // example above gives sqrt(2) / sqrt(2) = 1.
            return new Measurement(mean, Median(yvalues), sdev, sdev / Math.Sqrt(n), n);
        }

        /// <summary>
        /// Computes the median of a set of values.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static double Median(List<double> values)
        {
            var list = values.OrderBy(i => i).ToList();
            // For odd counts the middle element is taken; for even counts the two middle ones are
            // averaged, so {1, 2, 3, 4} gives 2.5.
            if (values.Count % 2 == 1)
                return list.Skip(values.Count / 2).First();
            else
                return (list.Skip((values.Count / 2) - 1).First() + list.Skip(values.Count / 2).First()) / 2.0;
        }
    }
}
