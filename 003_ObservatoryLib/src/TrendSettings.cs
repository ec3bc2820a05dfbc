/*
 * Holds the drawing options for a trend and raises Updated whenever one of them is set through its
 * property. Every setter stores the new value and then calls OnUpdated, even if the value did not
 * change. The constructor writes the fields directly, so no event fires during construction.
 * GetTrendValues and GetErrorBars turn a dictionary of Measurement entries into parallel lists of
 * nullable doubles. The Measurement field they read is chosen by the current Aggregation and
 * VarianceIndication settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class TrendSettings
    {
        private TrendPointsOrLines _PointsOrLines;
        private double _PointSize;
        private double _TickCapLength;
        private double _LineWidth;
        private Color _Color;
        private TrendAggregation _Aggregation;
        private TrendVarianceIndication _VarianceIndication;
        private TrendVarianceStyle _VarianceStyle;
        private WindowType _Window;
        private TrendVisibility _Visibility;
        private double _SourceAlpha;

        /// <summary>
        /// Carries no argument, so a handler cannot tell which property changed and has to re-read
        /// whatever it needs.
        /// </summary>
        public event Action Updated;

        public TrendPointsOrLines PointsOrLines
        {
            get { return _PointsOrLines; }
            set
            {
                _PointsOrLines = value;
                OnUpdated();
            }
        }

        public double PointSize
        {
            get { return _PointSize; }
            set
            {
                _PointSize = value;
                OnUpdated();
            }
        }

        public double TickCapLength
        {
            get { return _TickCapLength; }
            set
            {
                _TickCapLength = value;
                OnUpdated();
            }
        }

        public double LineWidth
        {
            get { return _LineWidth; }
            set
            {
                _LineWidth = value;
                OnUpdated();
            }
        }

        public Color Color
        {
            get { return _Color; }
            set
            {
                _Color = value;
                OnUpdated();
            }
        }

        public TrendAggregation Aggregation
        {
            get { return _Aggregation; }
            set
            {
                _Aggregation = value;
                OnUpdated();
            }
        }

        public TrendVarianceIndication VarianceIndication
        {
            get { return _VarianceIndication; }
            set
            {
                _VarianceIndication = value;
                OnUpdated();
            }
        }

        public TrendVarianceStyle VarianceStyle
        {
            get { return _VarianceStyle; }
            set
            {
                _VarianceStyle = value;
                OnUpdated();
            }
        }

        public WindowType Window
        {
            get { return _Window; }
            set
            {
                _Window = value;
                OnUpdated();
            }
        }

        public TrendVisibility Visibility
        {
            get { return _Visibility; }
            set
            {
                _Visibility = value;
                OnUpdated();
            }
        }

        public double SourceAlpha
        {
            get { return _SourceAlpha; }
            set
            {
                _SourceAlpha = value;
                OnUpdated();
            }
        }

        /// <summary>
        /// Uses a tick cap length of 0.25, a line width of 2 and black. The other options take the
        /// constructor's fixed choices.
        /// </summary>
        public static TrendSettings Default()
        {
            return new TrendSettings(0.25, 2, Colors.Black);
        }

        /// <summary>
        /// PointSize and Window are not assigned here. They keep 0 and the zero value of WindowType
        /// until set through their properties.
        /// </summary>
        public TrendSettings(double tickCapLength, double lineWidth, Color color)
        {
            _TickCapLength = tickCapLength;
            _LineWidth = lineWidth;
            _Color = color;
            _PointsOrLines = TrendPointsOrLines.Both;
            _Aggregation = TrendAggregation.Mean;
            _VarianceIndication = TrendVarianceIndication.StdDev;
            _VarianceStyle = TrendVarianceStyle.TicksAndCaps;
            _Visibility = TrendVisibility.TrendOnly;
            _SourceAlpha = 0.1;
        }

        /// <summary>
        /// Any aggregation other than Median reads the value field. The list follows the
        /// dictionary's enumeration order, one entry per key. It lines up by index with
        /// GetErrorBars only while the dictionary is not changed between the two calls.
        /// </summary>
        public List<double?> GetTrendValues(Dictionary<EndPoints, Measurement> curve)
        {
            if (_Aggregation == TrendAggregation.Median)
            {
                return curve.Select(i => i.Value.median).ToList();
            }
            else
            {
                return curve.Select(i => i.Value.value).ToList();
            }
        }

        public List<double?> GetErrorBars(Dictionary<EndPoints, Measurement> curve)
        {
            switch (_VarianceIndication)
            {
                case TrendVarianceIndication.StdDev:
                    return curve.Select(i => i.Value.standardDeviation).ToList();
                case TrendVarianceIndication.StdError:
                    return curve.Select(i => i.Value.standardError).ToList();
                case TrendVarianceIndication.None:
                default:
                    // Gives one null per entry so the list length still matches GetTrendValues;
                    // for example, three entries give null, null, null. Any VarianceIndication not
                    // handled above also lands here.
                    return Enumerable.Range(0, curve.Count).Select(i => new double?()).ToList();
            }
        }

        private void OnUpdated()
        {
            // With no subscribers the event is null, and this check keeps OnUpdated from invoking
            // it.
            if (Updated != null)
            {
                Updated.Invoke();
            }
        }
    }
}
