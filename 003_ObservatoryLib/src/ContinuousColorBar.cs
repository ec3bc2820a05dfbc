using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// A colour bar: the current colour map of the plot it is on, drawn as a gradient length
    /// pixels long and thickness pixels thick, with an axis of the colour range beside it (ticks
    /// and labels at round values, as on the plot axes) and an optional label above it. A vertical
    /// bar has the low end at the bottom and its axis on the right; a horizontal one has the low
    /// end at the left and its axis below. It follows the plot: a new colour map redraws the
    /// gradient and a new colour range relabels the axis.
    /// </summary>
    public class ContinuousColorBar : ScreenCanvas
    {
        private readonly double _Length;
        private readonly double _Thickness;
        private readonly double _FontSize;
        private readonly bool _IsHorizontal;

        /// <summary>
        /// Holds the gradient, the label and the tick stage at pixel positions.
        /// </summary>
        private readonly ScreenStage _Stage = new ScreenStage("colorbar");
        /// <summary>
        /// Tick marks and tick labels, rebuilt for each colour range.
        /// </summary>
        private readonly ScreenStage _Ticks = new ScreenStage("colorbarticks");
        private readonly ScreenString _Label;
        private ColorMapDrawing _Gradient;

        private IColorViewManager _Colors;
        private ColorMap _ShownMap;
        private double _ShownMin = double.NaN;
        private double _ShownMax = double.NaN;
        private readonly SyncActionToken _RefreshToken = new SyncActionToken("colorbar");

        public ContinuousColorBar(double length, double thickness, double fontSize, string label, bool horizontal)
            : base(null, null, "colorbar")
        {
            _Length = length;
            _Thickness = thickness;
            _FontSize = fontSize;
            _IsHorizontal = horizontal;
            if (!string.IsNullOrEmpty(label))
            {
                _Label = new ScreenString(label, fontSize);
            }
            SetPadding(fontSize / 4);
            _Stage.PlaceChildLiteral(_Ticks, new Vector2d(0, 0));
            Init(_Stage, ScreenBorder.White());
        }

        #region Sync

        /// <summary>
        /// Listens to the colour conversion of the sync for map and range changes, and shows the
        /// current ones.
        /// </summary>
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                var colors = sync.ColorConversion;
                if (colors != _Colors)
                {
                    StopListening();
                    _Colors = colors;
                    colors.ColorMapUpdated += OnColorsChanged;
                    colors.ConversionDataGlChanged += OnColorsChanged;
                    colors.ConversionGlTexChanged += OnColorsChanged;
                }
                OnColorsChanged();
            }
        }

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                StopListening();
                base.RemoveFromSync();
            }
        }

        private void StopListening()
        {
            if (_Colors == null) return;
            _Colors.ColorMapUpdated -= OnColorsChanged;
            _Colors.ConversionDataGlChanged -= OnColorsChanged;
            _Colors.ConversionGlTexChanged -= OnColorsChanged;
            _Colors = null;
        }

        /// <summary>
        /// Several changes before the next sync make one refresh.
        /// </summary>
        private void OnColorsChanged()
        {
            DoAtSync(Refresh, _RefreshToken);
        }

        /// <summary>
        /// Redraws the gradient when the map was replaced and lays the bar out again when the range
        /// changed (or the gradient is new).
        /// </summary>
        private void Refresh()
        {
            var colors = _Colors;
            if (colors == null) return;

            var map = (colors as ColorViewManager)?.Map;
            bool newGradient = false;
            if (map != null && map != _ShownMap)
            {
                _ShownMap = map;
                if (_Gradient == null)
                {
                    newGradient = true;
                    _Gradient = new ColorMapDrawing(AlongTheBar(map), _IsHorizontal, _Length, _Thickness);
                    // The gradient fills its box exactly, so ticks line up with its ends.
                    _Gradient.SetMargin(0);
                    _Gradient.SetPadding(0);
                }
                else
                {
                    _Gradient.Update(AlongTheBar(map));
                }
            }

            var bounds = colors.GetBounds();
            double min = bounds.MinValue.Value;
            double max = bounds.MaxValue.Value;
            if (newGradient || min != _ShownMin || max != _ShownMax)
            {
                _ShownMin = min;
                _ShownMax = max;
                Lay(min, max);
            }
        }

        #endregion

        #region Layout

        /// <summary>
        /// The gradient draws the map from the top down; a vertical bar shows the low end at the
        /// bottom, so it gets the map turned end for end.
        /// </summary>
        private ColorMap AlongTheBar(ColorMap map)
        {
            if (_IsHorizontal) return map;
            var reversed = map.Interp
                .Select(i => new KeyValuePair<double, Vector3d>(1 - i.Key, i.Value))
                .Reverse()
                .ToList();
            return new ColorMap(map.Map, reversed, map.TooLowColor, map.TooHighColor, map.NegInfColor, map.PosInfColor, map.NaNColor);
        }

        /// <summary>
        /// Places the label, the gradient and the ticks for the range min..max: major ticks with
        /// their values, minor ticks without, about one major tick per four font sizes of bar, the
        /// ends included when they are round values.
        /// </summary>
        private void Lay(double min, double max)
        {
            double gap = _FontSize / 4;
            double majorLength = _FontSize / 2;
            double minorLength = _FontSize / 4;
            double tickWidth = 1;
            double labelHeight = _Label == null ? 0 : _FontSize + gap;

            var ticks = Demarcations(min, max);
            double widest = ticks.Where(i => i.IsMajor).Select(i => ScreenString.MeasureString(i.Identifier, _FontSize)).DefaultIfEmpty(0).Max();
            double labelWidth = _Label == null ? 0 : ScreenString.MeasureString(_Label.Text, _FontSize);

            _Ticks.ClearChildren();
            Vector2d size;
            if (_IsHorizontal)
            {
                // The end labels are centred on the bar's ends, so half the widest one is kept
                // free on both sides.
                double side = widest / 2;
                var barAt = new Vector2d(side, labelHeight);
                double axisY = barAt.Y + _Thickness;
                foreach (var tick in ticks)
                {
                    double x = barAt.X + _Length * (tick.Value - min) / (max - min);
                    double length = tick.IsMajor ? majorLength : minorLength;
                    _Ticks.PlaceChildLiteral(new Screen1Quad(new Vector2d(tickWidth, length), Colors.Black), new Vector2d(x, axisY), AlignmentType.Center, AlignmentType.Low);
                    if (tick.IsMajor)
                    {
                        _Ticks.PlaceChildLiteral(new ScreenString(tick.Identifier, _FontSize), new Vector2d(x, axisY + majorLength + gap), AlignmentType.Center, AlignmentType.Low);
                    }
                }
                if (_Label != null)
                {
                    _Stage.PlaceChildLiteral(_Label, new Vector2d(barAt.X + _Length / 2, 0), AlignmentType.Center, AlignmentType.Low);
                }
                if (_Gradient != null)
                {
                    _Stage.PlaceChildLiteral(_Gradient, barAt);
                }
                size = new Vector2d(Math.Max(_Length + 2 * side, labelWidth), axisY + majorLength + gap + _FontSize);
            }
            else
            {
                // Half a font size above and below the bar leaves room for labels centred on its
                // ends.
                var barAt = new Vector2d(0, labelHeight + _FontSize / 2);
                double axisX = _Thickness;
                foreach (var tick in ticks)
                {
                    double y = barAt.Y + _Length * (max - tick.Value) / (max - min);
                    double length = tick.IsMajor ? majorLength : minorLength;
                    _Ticks.PlaceChildLiteral(new Screen1Quad(new Vector2d(length, tickWidth), Colors.Black), new Vector2d(axisX, y), AlignmentType.Low, AlignmentType.Center);
                    if (tick.IsMajor)
                    {
                        _Ticks.PlaceChildLiteral(new ScreenString(tick.Identifier, _FontSize), new Vector2d(axisX + majorLength + gap, y), AlignmentType.Low, AlignmentType.Center);
                    }
                }
                if (_Label != null)
                {
                    _Stage.PlaceChildLiteral(_Label, new Vector2d(0, 0));
                }
                if (_Gradient != null)
                {
                    _Stage.PlaceChildLiteral(_Gradient, barAt);
                }
                size = new Vector2d(Math.Max(axisX + majorLength + gap + widest, labelWidth), barAt.Y + _Length + _FontSize / 2);
            }
            _Stage.SetMinSize(size);
        }

        /// <summary>
        /// Round-valued ticks from min to max, both ends included.
        /// </summary>
        private List<DemarcationPoint> Demarcations(double min, double max)
        {
            if (!min.IsOK() || !max.IsOK() || max <= min) return new List<DemarcationPoint>();
            int desiredTicks = Math.Max(2, (int)(_Length / (4 * _FontSize)));
            // The demarcations stop short of their upper limit; a hair more lets a round maximum
            // have its tick.
            return AxisDemarcations.NumericDemarcations(min, max + (max - min) * 1e-9, desiredTicks).ToList();
        }

        #endregion
    }
}
