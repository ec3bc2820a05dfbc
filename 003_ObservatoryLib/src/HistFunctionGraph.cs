/*
 * Models a histogram drawn from a known distribution instead of samples. It holds a function
 * returning the expected number of points between two x values and answers binning requests by
 * evaluating it over each bin's edges. NormalDistn and RayleighDistn build such functions from CDF
 * differences scaled by the point count. HistLineIndicator describes a vertical marker line with
 * up to three labels placed at fractional heights.
 */
using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
    public class HistFunctionGraph : IDensityFunction, IHistogram
    {
        public bool ShowAsCurve { get; set; }
        public HistogramDisplayInfo Settings { get; private set; }
        public double MinX { get; private set; }
        public double MaxX { get; private set; }

        public bool IsAllIntegers()
        {
            return TreatAsIntegers;
        }

        public readonly int ApproxTotalPoints;
        public readonly bool TreatAsIntegers;
        /// <summary>
        /// Takes (x0, x1) and returns the expected count between them; in this file's calls x0 is
        /// always the lower bound.
        /// </summary>
        Func<double, double, double> _CountInRange;

        public int NumPoints {
            get
            {
                return ApproxTotalPoints;
            }
        }

        public HistFunctionGraph(int approxTotalPoints, Func<double, double, double> countInRange, double min, double max, HistogramDisplayInfo settings, bool treatAsIntegers = false, bool showAsCurve=true)
        {
            ApproxTotalPoints = approxTotalPoints;
            _CountInRange = countInRange;
            MinX = min;
            MaxX = max;
            Settings = settings;
            TreatAsIntegers = treatAsIntegers;
            ShowAsCurve = showAsCurve;
        }

        public static HistFunctionGraph NormalDistn(int nPoints, double sigma, double mean, HistogramDisplayInfo settings)
        {
            // Six standard deviations on each side leave only a negligible tail outside the range.
            double min = mean - 6 * sigma;
            double max = mean + 6 * sigma;
            return new HistFunctionGraph(nPoints, (double x0, double x1) => nPoints * (ObsMath.NormalCDF(x1, sigma, mean) - ObsMath.NormalCDF(x0, sigma, mean)), min, max, settings, showAsCurve:true);
       }

        public static HistFunctionGraph RayleighDistn(int nPoints, double sigma, HistogramDisplayInfo settings)
        {
            double max = 6 * sigma;
            return new HistFunctionGraph(nPoints, (double x0, double x1) => nPoints * (ObsMath.RayleightCDF(x1, sigma) - ObsMath.RayleightCDF(x0, sigma)), 0, max, settings, showAsCurve:true);
        }

        /// <summary>
        /// Out-of-range counts use double.MinValue and double.MaxValue as the far bounds, so
        /// everything beyond the outer edges is attributed to below or above.
        /// </summary>
        public BinnedValues GetBinnedValues(BinSpec spec)
        {
            double[] endpoints = spec.EndPoints();

            double[] bins = new double[endpoints.Length - 1];

            for (int setAt=0; setAt<bins.Length; setAt++)
            {
                bins[setAt] = _CountInRange(endpoints[setAt], endpoints[setAt + 1]);
            }

            double tooHigh = _CountInRange(endpoints[bins.Length], double.MaxValue);
            double tooLow = _CountInRange(double.MinValue, endpoints[0]);

            return new BinnedValues(endpoints, bins, tooLow, tooHigh);
        }

        public BinnedValues GetSuperBinResolution(BinSpec spec, int totalPts)
        {
            // Keeps the zero point and range but narrows the width so the range spans totalPts
            // bins; MinValue 0, MaxValue 10 and totalPts 100 give width 0.1. The final bin count
            // still comes from NumberOfBins, which includes the bin holding MaxValue.
            double nBinWidth = (spec.MaxValue - spec.MinValue) / totalPts;
            BinSpec nSpec = new BinSpec(spec.ZeroPoint, nBinWidth, spec.MinValue, spec.MaxValue);
            return GetBinnedValues(nSpec);
        }
    }

    

    public struct HistLineIndicator<TX> where TX : IReal<TX>
    {
        public TX Value;
        public Color Color;

        /// <summary>
        /// From the bottom to the top
        /// </summary>
        public double LineFracHeight;

        public string Label;
        /// <summary>
        /// From the bottom to the top
        /// </summary>
        public double LabelFracHeight;

        public string UpperLabel;
        public double UpperLabelFracHeight;

        public string LowerLabel;
        public double LowerLabelFracHeight;

        /// <summary>
        /// Note the parameter order: lowerLabelFracHeight comes before upperLabelFracHeight, the
        /// reverse of the label strings.
        /// </summary>
        public HistLineIndicator(TX value, Color color, string label, string upperLabel, string lowerLabel, double lineFracHeight, double labelFracHeight, double lowerLabelFracHeight, double upperLabelFracHeight)
        {
            Value = value;
            Color = color;
            Label = label;
            UpperLabel = upperLabel;
            LowerLabel = lowerLabel;
            LineFracHeight = lineFracHeight;
            LabelFracHeight = labelFracHeight;
            LowerLabelFracHeight = lowerLabelFracHeight;
            UpperLabelFracHeight = upperLabelFracHeight;
        }
    }
}
