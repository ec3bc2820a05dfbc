/*
 * Shows summary statistics for several sample histograms side by side. UpdateExpandedStage
 * rebuilds the whole expanded view: a header column of row names, then one column per histogram in
 * that histogram's edge color. Each column holds count, mean, median, standard deviation, min, max
 * and range, computed by HistogramStats over the current Min/Max filter. Source and filter changes
 * go through DoAtSync and then rebuild, and a clear button is shown only while a filter is set and
 * the box is showing.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public struct StatBoxSettings
    {
        public bool Hide;
        public Placement Placement;
        public bool Expanded;

        public StatBoxSettings(bool hide, Placement placement, bool expanded)
        {
            Hide = hide;
            Placement = placement;
            Expanded = expanded;
        }

        public static StatBoxSettings Default()
        {
            // Shown and collapsed by default, with a fractional placement.
            return new StatBoxSettings(false, Placement.Fractional(new Vector2d(0.15, 0.1), new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low), false);
        }
    }

    public class HistogramStatsBox : StatsBox
    {
        Dictionary<string, Histogram> _Source;

        public double? Min { get; private set; }
        public double? Max { get; private set; }
        public DataFormat XFormat { get; private set; }

        public HistogramStatsBox(Dictionary<string, Histogram> source, DataFormat xFormat, double fontSize) : base(fontSize)
        {
            _Source = source;
            XFormat = xFormat;
            // Min and Max are still null here, so the first build has no filter.
            UpdateExpandedStage();
        }

        protected override void UpdateExpandedStage()
        {
            _ExpandedStage.ClearChildren();

            Dictionary<string, HistogramStats> htStats = _Source.ToDictionary(i => i.Key, i => HistogramStats.FromValues(i.Value.Settings.EdgeColor, i.Value.Source, Min, Max));

            // y is a row counter captured by the place lambdas, which post-increment it; each
            // label sits at row * deltaY.
            double deltaY = 30 * _Scale;
            double y = 0;



            ScreenColumn headerCol = new ScreenColumn(50 * _Scale, AlignmentType.Low);
            Action<string> placeHeader = (str) => headerCol.PlaceChildInColumn(new ScreenLabel(str + ": ", _FontSize), y++ * deltaY);

            placeHeader("Count");
            placeHeader("Mean");
            placeHeader("Median");
            placeHeader("StdDev");
            placeHeader("Min");
            placeHeader("Max");
            placeHeader("Range");

            Func<double, string> localFormat = (d) => AxisDemarcations.FormatValue(d, XFormat);
            Func<double, string> localFormatRange = (d) => AxisDemarcations.FormatRange(d, XFormat);
            // A set bound is shown with a square bracket and an open one as infinity with a round
            // bracket, so Min 2 with no Max reads like [2,+Inf).
            string minStr = Min.HasValue ? "["+ localFormat(Min.Value) : "(-Inf";
            string maxStr = Max.HasValue ? localFormat(Max.Value)+"]" : "+Inf)";
            
            placeHeader("Filter range: " + minStr + "," + maxStr);

            headerCol.SetMinHeight(y);

            _ExpandedStage.PlaceChildLiteral(headerCol, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low, 0);
            double stageWidth = 100 * _Scale;
            double dx = 50*_Scale;

            // Date values need wider text, so each data column widens from 100 to 250 scaled
            // units.
            if (XFormat == DataFormat.Datetime)
            {
                stageWidth = 250 * _Scale;
            }


            foreach (HistogramStats stats in htStats.Values)
            {
                // Reset so each data column starts at the top row.
                y = 0;
                ScreenColumn col = new ScreenColumn(stageWidth, AlignmentType.High);
                Action< string> place = (d) => col.PlaceChildInColumn(new ScreenLabel(d, _FontSize, foreColor: stats.Color), y++ * deltaY);
                place(stats.Count.ToString());
                place(localFormat(stats.Mean));
                place(localFormat(stats.Med));
                place(localFormatRange(stats.Std));
                place(localFormat(stats.Min));
                place(localFormat(stats.Max));
                place(localFormatRange(stats.Range));


                _ExpandedStage.PlaceChildLiteral(col, new Vector2d(dx, 0), AlignmentType.Low, AlignmentType.Low, 0);

                dx += stageWidth;
            }

            // After the loop, y holds the row count of the last column built, or of the header
            // column when there are no histograms.
            Vector2d size = new Vector2d(dx, (y + 1) * deltaY);
            _ExpandedStage.SetMinSize(size);

            // The two checks below are not exclusive alternatives. The button is added only if a
            // filter exists, the box is showing and the button is not yet placed. It is removed
            // when there is no filter or the box is hidden.
            if ((Min.HasValue || Max.HasValue))
            {
                if (!_MainStage.ContainsChild(_ClearBtn) && _Showing)
                {
                    _MainStage.PlaceChildLiteral(_ClearBtn, size + _OffsetExpand, AlignmentType.High, AlignmentType.High, 2, true);
                }
            }
            if((!Min.HasValue && !Max.HasValue)||!_Showing)
            {
                if (_MainStage.ContainsChild(_ClearBtn))
                {
                    _MainStage.RemoveChild(_ClearBtn);
                }
            }
            
        }


        public void UpdateSource(Dictionary<string, Histogram> source)
        {
            DoAtSync(() =>
            {
                _Source = source;
                UpdateExpandedStage();
            });
        }

        public void UpdateFilter(double? min, double? max)
        {
            DoAtSync(() =>
            {
                Min = min;
                Max = max;
                OnFilterUpdated();
                UpdateExpandedStage();
            });

        }

        

        /// <summary>
        /// Clearing both bounds also removes the clear button on the rebuild that UpdateFilter
        /// triggers.
        /// </summary>
        protected override void ClearFilters()
        {
            UpdateFilter(null, null);
        }
    }
}
