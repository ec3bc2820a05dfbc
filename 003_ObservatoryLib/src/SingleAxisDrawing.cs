/*
 * Holds the display settings for one plot axis and the tick data produced for it.
 * SingleAxisSettings and TickSettings keep plain fields behind properties whose setters store the
 * value and raise Updated, so a listener learns of each single change. SinglePhysicalAxisSettings
 * adds axis and mouse-over colors plus HideAll and ShowAll, which change several fields at once
 * and raise Updated only once. Major and minor ticks are separate TickSettings objects with their
 * own Updated events. Tick, TickLabel and TickSet are plain containers that carry computed tick
 * positions and labels.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;
using System;

namespace ObservatoryLib
{
    public class SingleAxisSettings
    {
        #region Updatability

        protected string _AxisLabel = "";
        /// <summary>
        /// Both font sizes start as AutoScale(1); the Pixels setters below replace them with an
        /// explicit size.
        /// </summary>
        protected FontSize _AxisLabelFontSize = FontSize.AutoScale(1);
        protected Color _AxisLabelColor = Colors.Black;
        protected FontSize _TickLabelFontSize = FontSize.AutoScale(1);
        protected Color _TickLabelColor = Colors.Black;
        protected bool _ShowHideAxisLabel = true;
        protected bool _ShowHideTickLabels = true;
        /// <summary>
        /// Readonly references: ticks are restyled through their own properties, which raise the
        /// TickSettings' Updated event and not this class's.
        /// </summary>
        public readonly TickSettings MajorTicks = new TickSettings(0.02);
        public readonly TickSettings MinorTicks = new TickSettings(0.01);
        private int _TargetTickCount = 12;
        protected bool _DrawAxes = true;
        protected bool _DisableMouseOverRegion = false;

        public event Action Updated;

        protected void OnUpdated()
        {
            // Does nothing when no handler is subscribed.
            Updated?.Invoke();
        }

        public bool DrawAxes { get { return _DrawAxes; } set { _DrawAxes = value; OnUpdated(); } }

        public string AxisLabel
        {
            get { return _AxisLabel; }
            set { _AxisLabel = value; OnUpdated(); }
        }

        public FontSize AxisLabelFontSize
        {
            get { return _AxisLabelFontSize; }
            set { _AxisLabelFontSize = value; OnUpdated(); }
        }

        /// <summary>
        /// Write-only shortcut that goes through the AxisLabelFontSize setter, so it also raises
        /// Updated.
        /// </summary>
        public double AxisLabelFontSizePixels
        {
            set { AxisLabelFontSize = FontSize.Explicit(value); }
        }

        public Color AxisLabelColor
        {
            get { return _AxisLabelColor; }
            set { _AxisLabelColor = value; OnUpdated(); }
        }

        public FontSize TickLabelFontSize
        {
            get { return _TickLabelFontSize; }
            set { _TickLabelFontSize = value; OnUpdated(); }
        }

        public double TickLabelFontSizePixels
        {
            set { TickLabelFontSize = FontSize.Explicit(value); }
        }

        public Color TickLabelColor 
        {
            get { return _TickLabelColor; }
            set { _TickLabelColor = value; OnUpdated(); }
        }

        public bool ShowHideAxisLabel
        {
            get { return _ShowHideAxisLabel; }
            set { _ShowHideAxisLabel = value; OnUpdated(); }
        }

        public bool ShowHideTickLabels
        {
            get { return _ShowHideTickLabels; }
            set { _ShowHideTickLabels = value; OnUpdated(); }
        }

        public bool DisableMouseOverRegion
        {
            get { return _DisableMouseOverRegion; }
            set { _DisableMouseOverRegion = value; OnUpdated(); }
        }

        public int TargetTickCount
        {
            get { return _TargetTickCount; }
            set { _TargetTickCount = value; OnUpdated(); }
        }

        #endregion
    }

    public class TickSettings
    {
        protected bool _DrawTicks = true;
        protected double _TickLength;
        protected Color _TickColor = Colors.Black;
        protected double _PixelThickness = 2;

        /// <summary>
        /// Length has no default and must be given; the axis settings pass 0.02 for major and 0.01
        /// for minor ticks.
        /// </summary>
        public TickSettings(double tickLength)
        {
            _TickLength = tickLength;
        }

        /// <summary>
        /// Changes the flag without raising Updated, unlike the Draw setter; HideAll and ShowAll
        /// call this and then raise the axis settings' own Updated once.
        /// </summary>
        public void Hide()
        {
            _DrawTicks = false;
        }

        public void Show()
        {
            _DrawTicks = true;
        }

        #region Updatability

        public event Action Updated;

        protected void OnUpdated()
        {
            Updated?.Invoke();
        }

        public bool Draw
        {
            get { return _DrawTicks; }
            set { _DrawTicks = value; OnUpdated(); }
        }

        public double Length
        {
            get { return _TickLength; }
            set { _TickLength = value; OnUpdated(); }
        }

        public Color Color
        {
            get { return _TickColor; }
            set { _TickColor = value; OnUpdated(); }
        }

        public double PixelThickness
        {
            get { return _PixelThickness; }
            set { _PixelThickness = value; OnUpdated(); }
        }

        #endregion
    }

    public class SinglePhysicalAxisSettings : SingleAxisSettings
    {
        private Color _AxisColor = Colors.Black;
        /// <summary>
        /// Mouse-over and drag highlights are both blue, at alpha 0.4 and 0.8.
        /// </summary>
        private Color _MouseOverColor = Colors.Blue.WithAlpha(0.4);
        private Color _MouseDragColor = Colors.Blue.WithAlpha(0.8);
        /// <summary>
        /// Null until a length is assigned.
        /// </summary>
        private double? _MouseOverLength = null;

        #region Updatability

        public Color AxisColor
        {
            get { return _AxisColor; }
            set { _AxisColor = value; OnUpdated(); }
        }

        public double? MouseOverLength
        {
            get { return _MouseOverLength; }
            set { _MouseOverLength = value; OnUpdated(); }
        }

        public Color MouseOverColor
        {
            get { return _MouseOverColor; }
            set { _MouseOverColor = value; OnUpdated(); }
        }

        public Color MouseDragColor
        {
            get { return _MouseDragColor; }
            set { _MouseDragColor = value; OnUpdated(); }
        }

        public void HideAll()
        {
            // Fields are written directly instead of through the setters, so the whole change
            // raises one Updated event rather than one per field.
            _DrawAxes = false;
            MajorTicks.Hide();
            MinorTicks.Hide();
            _ShowHideAxisLabel = false;
            _ShowHideTickLabels = false;
            OnUpdated();
        }

        public void ShowAll()
        {
            _DrawAxes = true;
            MajorTicks.Show();
            MinorTicks.Show();
            _ShowHideAxisLabel = true;
            _ShowHideTickLabels = true;
            OnUpdated();
        }

        #endregion
    }

    public struct TickLabel
    {
        public readonly double Value;
        public readonly double MinDataRep;
        public readonly double MaxDataRep;
        public readonly string Label;
        public readonly double StandoffRows;
        public TickLabel(double value, double minDataRep, double maxDataRep, string label, double standoffRows)
        {
            Value = value;
            MinDataRep = minDataRep;
            MaxDataRep = maxDataRep;
            Label = label;
            StandoffRows = standoffRows;
        }
    }

    /// <summary>
    /// Unlike TickLabel, its fields are public and writable.
    /// </summary>
    public struct Tick
    {
        public double Value;
        public double MinFactor;
        public double MaxFactor;
        public double Thickness;
        public Color Color;
        public Tick(double value, double minFactor, double maxFactor, double thickness, Color color)
        {
            Value = value;
            MinFactor = minFactor;
            MaxFactor = maxFactor;
            Thickness = thickness;
            Color = color;
        }
    }

    /// <summary>
    /// Pairs the ticks with their labels; both arrays are stored as given, not copied.
    /// </summary>
    public class TickSet
    {
        public readonly Tick[] Ticks;
        public readonly TickLabel[] Labels;
        public TickSet(Tick[] ticks, TickLabel[] labels)
        {
            Ticks = ticks;
            Labels = labels;
        }
    }
}
