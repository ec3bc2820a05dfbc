/*
 * Turns per-set bin counts into bars, one BarStack per histogram bin. CreateBars builds each stack
 * and feeds it one count per data set, in set order, through AddBar. AddBar converts the count
 * with the counting mode and either stacks it on the earlier bars or places it from zero, tracking
 * the tallest value and a combined Poisson error. ProcessForSuperposition orders one stack's bars
 * by height and assigns colors, optionally blending them through MultMany and Mult.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class BarStack
    {
        public readonly List<BarStackItem> Bars = new List<BarStackItem>();
        public readonly double MinX;
        public readonly double MaxX;
        public readonly HistCountingMode Mode;
        public readonly bool IsStacked;

        public double TotalCount { get; private set; }
        public double MaxY { get; private set; }

        /// <summary>
        /// Error of the bar height in mode units: combined in quadrature when stacked, otherwise
        /// the largest single-bar error.
        /// </summary>
        public double PoissonStd { get; private set; }

        public BarStack(double minX, double maxX, HistCountingMode mode, bool isStacked)
        {
            MinX = minX;
            MaxX = maxX;
            Mode = mode;
            IsStacked = isStacked;
            MaxY = 0;

            PoissonStd = 0;
        }

        public void AddBar(double count, double total, double grand)
        {
            double val = Mode.GetValueForCount(count, total, grand);
            // Square root of the count, scaled into mode units by val/count. Count 4 in Fraction
            // mode with a set total of 16 gives val 0.25 and error 2 * 0.25 / 4 = 0.125. A zero
            // count gives 0 instead of dividing by zero.
            double poissonStdInValues = count == 0 ? 0 : Math.Sqrt(count) * val / count;


            TotalCount += count;

            BarStackItem item;

            if (IsStacked)
            {
                double newMaximum = MaxY + val;
                // The new bar sits on the running height, so MaxY must be read here before it is
                // increased below.
                item = new BarStackItem(count, MaxY, newMaximum);
                PoissonStd = Math.Sqrt(PoissonStd * PoissonStd + poissonStdInValues * poissonStdInValues);

                MaxY += val;
            }
            else
            {
                item = new BarStackItem(count, 0, val);
                MaxY = Math.Max(MaxY, val);
                PoissonStd = Math.Max(PoissonStd, poissonStdInValues);
            }

            Bars.Add(item);
        }

        public static BarStack[] CreateBars(BinnedValues[] binned, HistCountingMode mode, bool isStacked)
        {
            // All sets are taken to share the first set's bins; an empty array makes First throw.
            int numBins = binned.First().NumBins;


            double[] endpoints = binned.First().EndPoints;

            // Totals come from NumPoints, so out-of-range values count toward the Fraction and
            // Percent denominators.
            int[] totals = binned.Select(i => i.NumPoints).ToArray();
            int grandTotal = totals.Sum();

            BarStack[] allBars = new BarStack[numBins];

            for (int binAt = 0; binAt < numBins; binAt++)
            {
                BarStack bar = new BarStack(endpoints[binAt], endpoints[binAt + 1], mode, isStacked);
                for (int setAt = 0; setAt < binned.Length; setAt++)
                {
                    bar.AddBar(binned[setAt].Counts[binAt], totals[setAt], grandTotal);
                }

                allBars[binAt] = bar;
            }

            return allBars;
        }


        public static List<Tuple<BarStackItem, Color>> ProcessForSuperposition(BarStack stack, Color[] colors, bool blend)
        {
            if (colors.Length == 0)
            {
                return new List<Tuple<BarStackItem, Color>>();
            }

            Dictionary<int, BarStackItem> bars = new Dictionary<int, BarStackItem>();
            for (int setAt=0; setAt<stack.Bars.Count; setAt++)
            {
                bars.Add(setAt, stack.Bars[setAt]);
            }

            // Bars are sorted by ascending top, each keeping the color at its original set index,
            // so the tallest ends last.
            List<Tuple<BarStackItem, Color>> results = bars.OrderBy(i => i.Value.ValueTop).Select(i => new Tuple<BarStackItem, Color>(i.Value, colors[i.Key])).ToList();
            Color last = results.Last().Item2;
            List<Color> listSoFar = new List<Color>() { last };
           
            // Walks from the second-tallest down to the shortest; with blend, each bar's color is
            // mixed with the colors of every taller bar collected so far, while the tallest keeps
            // its own.
            for (int setAt = results.Count - 2; setAt >= 0; setAt--)
            {
                Color construction;
                if (blend)
                {
                    listSoFar.Add(results[setAt].Item2);
                    construction = MultMany(listSoFar);
                }
                else
                {
                    construction = results[setAt].Item2;
                }

                results[setAt] = new Tuple<BarStackItem, Color>(results[setAt].Item1, construction);
            }


            return results;
        }

        private static Color MultMany(List<Color> colors)
        {
            if (colors.Count == 1)
            {
                return colors[0];
            }

            colors = colors.OrderBy(i => i.R).ThenBy(i => i.G).ThenBy(i => i.B).ThenBy(i => i.A).ToList();
            Color exponent = colors[0];

            for (int i = 0; i < colors.Count; i++)
            {
                exponent = Mult(exponent, colors[i]);
            }

            return exponent;
        }

        /// <summary>
        /// Averages red, green and blue half and half and returns an opaque color, ignoring both
        /// alphas; reds of 100 and 200 give 150. Repeated calls halve the weight of earlier colors.
        /// </summary>
        private static Color Mult(Color a, Color b)
        {
            double strength = 0.5;

            

            double s1 = 1 - strength;
            double s2 = strength;

            int nR = (int)(a.R * s1 + b.R * s2);
            int nG = (int)(a.G * s1 + b.G * s2);
            int nB = (int)(a.B * s1 + b.B * s2);

            return new Color(255, nR, nG, nB);
        }
    }

    public struct BarStackItem
    {
        public double Count;
        public double ValueBottom;
        public double ValueTop;

        public BarStackItem(double count, double valueBottom, double valueTop)
        {
            Count = count;
            ValueBottom = valueBottom;
            ValueTop = valueTop;
        }

        /// <summary>
        /// Estimates the counts above a ceiling by linear interpolation over the bar's span: bottom
        /// 0, top 10, count 4 and ceiling 5 give round(5/10 * 4) = 2.
        /// </summary>
        public int NumberExceeding(double ceiling)
        {
            if (ceiling >= ValueTop)
            {
                return 0;
            }
            if (ceiling <= ValueBottom)
            {
                return (int)Math.Round(Count);
            }

            return (int)Math.Round((ValueTop - ceiling) / (ValueTop - ValueBottom) * Count);
        }
    }
}
