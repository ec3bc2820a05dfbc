/*
 * Two input widgets built on ScreenStage drawings: a labelled on/off toggle row and a horizontal
 * slider. The slider keeps a nullable Value between MinValue and MaxValue. It draws a gray track
 * capsule, an optional green highlight capsule and a round knob, and turns mouse drags into value
 * changes. Each drag move raises ValueUpdated with IsStillDragging true, and mouse-up raises a
 * final event only if the value changed since it was last reported. Every state change and redraw
 * runs inside DoAtSync, and event handlers are started with Task.Run.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    /// <summary>
    /// Horizontal row of a fixed-width label followed by a ToggleButton; it relays the button's
    /// Toggled event to its own subscribers.
    /// </summary>
    public class ToggleButtonForm : ScreenStackPanel
    {
        public readonly string Name;
        public readonly ScreenLabel Lbl;
        public readonly ToggleButton Button;
        public bool On => Button.On;

        public event Action<bool> Toggled;

        public ToggleButtonForm(
            string name,
            bool on,
            double fontSize = ScreenString.DefaultFontSize,
            double lblWidth = 150
            ) : base("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch)
        {
            Name = name;

            // Button radius comes from the font size, e.g. 16 gives a 10 px radius and 12 px of
            // travel.
            var height = fontSize * 5 / 8;

            Button = new ToggleButton(height, height*1.2, on);

            Lbl = new ScreenLabel(name, fontSize: fontSize);
            Lbl.SetMinWidth(lblWidth);
            IsHorizontal = true;
            AddToStack(Lbl,Button);

            Button.Toggled += _Button_Clicked;
        }

        private void _Button_Clicked(bool obj)
        {
            // Listeners are started on a pool thread, not inside the button's DoAtSync callback.
            Task.Run(() => Toggled?.Invoke(obj));
        }

        /// <summary>
        /// Sets the button from an outside value. ToggleButton.SetValue raises no Toggled, so this
        /// does not echo back to listeners.
        /// </summary>
        public void SetReceivedValue(bool on)
        {
            DoAtSync(() =>
                {
                    Button.SetValue(on);
                }
            );            
        }
    }


    public class ScreenSlider : ScreenStage
    {
        /// <summary>
        /// Points per circle: _NPts for the knob, _NPtsLo for the track and highlight capsules.
        /// </summary>
        private const int _NPts = 50;
        private const int _NPtsLo = 20;
        public readonly double MinValue;
        public readonly double MaxValue;
        private readonly double _RadPix;
        private readonly double _SlidePix;
        private Color _BackColor = Colors.DarkGray;
        private Color _KnobColor = Colors.LightGray;
        private Color _KnobEdgeColor = Colors.Black;
        private Color _HiLiteColor = Colors.BrightGreen;
        /// <summary>
        /// _Drawing holds the track (layer 1) and knob (layer 3); _HDrawing holds only the
        /// highlight on layer 2, so the highlight is cleared and committed apart from the other
        /// two.
        /// </summary>
        private readonly ScreenDrawing _Drawing = new ScreenDrawing(8, 2);
        private readonly ScreenDrawing _HDrawing = new ScreenDrawing(8, 2);
        private readonly Name _BkgdName;
        private readonly Name _ForeName;
        /// <summary>
        /// Value when the current drag began; each drag move is applied relative to it, not to the
        /// previous move.
        /// </summary>
        private double _ValAtStart;
        /// <summary>
        /// Last value sent in a final ValueUpdated or set by SetValue or the constructor; mouse-up
        /// compares against it to skip repeats.
        /// </summary>
        private double? _LastReported;

        public class SlideEventArgs
        {
            public readonly ScreenSlider Sender;
            public readonly double Value;
            public readonly bool IsStillDragging;

            public SlideEventArgs(ScreenSlider sender, double value, bool isStillDragging)
            {
                Sender = sender;
                Value = value;
                IsStillDragging = isStillDragging;
            }
        }

        public event Action<SlideEventArgs> ValueUpdated;

        public double? Value { get; private set; } = null;

        public ScreenSlider(
            double minValue,
            double maxValue,
            double? value,
            double radPix,
            double slidePix) : base(null)
        {
            _RadPix = radPix;
            _SlidePix = slidePix;

            MinValue = minValue;
            MaxValue = maxValue;
            Value = value;
            // The starting value counts as reported, as one set by SetValue does.
            _LastReported = value;

            PlaceChildLiteral(_Drawing, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            PlaceChildLiteral(_HDrawing, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            SetMinSize(2 * radPix + slidePix, 2 * radPix);

            _HDrawing.SetActiveLayer(2);
            _BkgdName = Name.NewName();
            _ForeName = _Drawing.Actions.PickNames.Auto(2).Name;

            _Drawing.Actions.Drag += Actions_Drag;
            _Drawing.Actions.MouseUpOccurred += Actions_MouseUpOccurred;
            // Both mouse-up events go to one handler; the _LastReported check there keeps a
            // release seen through both from being reported twice.
            _Drawing.Actions.MouseUpReceived += Actions_MouseUpOccurred;

            DoAtSync(() =>
            {
                UpdateDrawing();
            }
            );
            
        }

        /// <summary>
        /// Changes the value from code. It redraws but raises no ValueUpdated, and marks the value
        /// as reported so a later mouse-up without a drag does not emit it.
        /// </summary>
        public void SetValue(double? value)
        {
            DoAtSync(() =>
            {
                Value = value;
                _LastReported = Value;
                UpdateDrawing();
            }
            );            
        }

        /// <summary>
        /// Draws the highlight capsule spanning min..max, clamped to the slider range, replacing
        /// any earlier highlight.
        /// </summary>
        public void SetHighlight(double min, double max)
        {
            DoAtSync(() =>
                {
                    DrawHighlight(min, max);
                }
            );            
        }


        private void Actions_MouseUpOccurred(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
                {
                    W("Mouse up occurred.");
                    // A null value, meaning nothing has been set yet, is never reported.
                    if (Value.HasValue)
                    {
                        if (Value != _LastReported)
                        {
                            _LastReported = Value;
                            var args = new SlideEventArgs(this, Value.Value, false);
                            Task.Run(() => ValueUpdated?.Invoke(args));
                        }
                    }
                }
            );            
        }

        private void Actions_Drag(MouseDragEventArgs obj)
        {
            DoAtSync(() =>
            {
                var s = $"Drag with reset? {obj.IsResetting}";

                // IsResetting marks the start of a new drag, so the reference value is captured
                // once per drag.
                if (obj.IsResetting)
                {
                    _ValAtStart = Value.Value;
                    s += $" ValAtStart = {_ValAtStart}";

                }
                W(s);
                // Drag distance as a fraction of the track, scaled to the value range. With
                // slidePix 100 and range 0..10, a 25 px drag starting from 4 gives 4 + 0.25*10 =
                // 6.5; results past the ends are clamped.
                var dx = (obj.DragDelta.X) / _SlidePix;
                Value = (_ValAtStart + dx * (MaxValue - MinValue)).Clamp(MinValue, MaxValue);

                var args = new SlideEventArgs(this, Value.Value, true);
                // Raised on every move; the settled value follows on mouse-up.
                Task.Run(() => ValueUpdated?.Invoke(args));

                UpdateDrawing();
            }
            );
        }


        private void DrawBackground()
        {
            // Capsule outline: angles below pi, the right half where sin is positive, are centred
            // at MaxValue's position and the rest at MinValue's, with a quarter of the knob
            // radius.
            var theta = ObsMath.TwoPiPhases(_NPtsLo).ToArray();
            var bOutside = theta.ToArray(i => GetPoint(i, i < Math.PI ? MaxValue : MinValue, _RadPix * 0.25));

            var pts = new System.Collections.Generic.List<Vector2d>();
            // Fan triangulation from the first outline point, triangles (0, j-1, j) for j from 2
            // on, which fills the convex capsule.
            for (var j = 2; j < theta.Length; j++)
            {
                pts.Add(bOutside[0]);
                pts.Add(bOutside[j - 1]);
                pts.Add(bOutside[j]);
            }

            // Only the named track shapes are cleared, which leaves the knob's shapes in the same
            // drawing.
            _Drawing.Clear(_BkgdName);
            _Drawing.SetActiveLayer(1);
            _Drawing.AddTris(pts.ToArray(), _BackColor.ToObsColor(), name: _BkgdName);
        }

        private void DrawHighlight(double hmin, double hmax)
        {
            // Out-of-range bounds are clamped, e.g. with range 0..10, SetHighlight(-5, 3) spans
            // 0..3.
            hmin = hmin.Clamp(MinValue, MaxValue);
            hmax = hmax.Clamp(MinValue, MaxValue);

            var theta = ObsMath.TwoPiPhases(_NPtsLo).ToArray();
            var bOutside = theta.ToArray(
                i => GetPoint(i, i < Math.PI ? hmax : hmin, _RadPix * 0.15));

            var pts = new System.Collections.Generic.List<Vector2d>();
            for (var j = 2; j < theta.Length; j++)
            {
                pts.Add(bOutside[0]);
                pts.Add(bOutside[j - 1]);
                pts.Add(bOutside[j]);
            }


            // The highlight drawing is cleared whole and committed on its own, apart from the
            // track and knob.
            _HDrawing.Clear();
            _HDrawing.AddTris(pts.ToArray(), _HiLiteColor.ToObsColor());
            _HDrawing.Commit();

        }



        /// <summary>
        /// Rebuilds the track and knob, then commits _Drawing.
        /// </summary>
        private void UpdateDrawing()
        {
            DrawBackground();
            DrawKnob();
            _Drawing.Commit();
        }

        private void DrawKnob()
        {
            var val = Value;
            _Drawing.Clear(_ForeName);
            // With no value the knob shapes stay cleared, so only the track shows.
            if (!val.HasValue)
            {
                _Drawing.Commit();
                return;
            }

            var theta = ObsMath.TwoPiPhases(_NPts).ToArray();
            var xOutside = theta.ToArray(i => GetPoint(i, val.Value, _RadPix*1.0));
            var xInside = theta.ToArray(i => GetPoint(i, val.Value, _RadPix*0.85));

            var pInside = new System.Collections.Generic.List<Vector2d>();
            var pOutside = new System.Collections.Generic.List<Vector2d>();
            for (var j = 2; j < theta.Length; j++)
            {
                pInside.Add(xInside[0]);
                pInside.Add(xInside[j - 1]);
                pInside.Add(xInside[j]);

                pOutside.Add(xOutside[0]);
                pOutside.Add(xOutside[j - 1]);
                pOutside.Add(xOutside[j]);
            }

            _Drawing.SetActiveLayer(3);
            _Drawing.AddTris(pOutside.ToArray(), _KnobEdgeColor.ToObsColor(), name: _ForeName);
            _Drawing.AddTris(pInside.ToArray(), _KnobColor.ToObsColor(), name: _ForeName);
            _Drawing.Commit();
        }

        /// <summary>
        /// Maps a value to a circle centre on the track and returns the point at angle theta and
        /// radius rad around it. The centre x is _RadPix plus the value's fraction of the range
        /// times _SlidePix, and the centre y is _RadPix. For example, radPix 10, slidePix 100,
        /// range 0..10 and value 5 give centre (60, 10). Theta 0 gives the smallest y, and pi/2 the
        /// largest x.
        /// </summary>
        private Vector2d GetPoint(double theta, double value, double rad)
        {
            var x = _RadPix;

            var vc = (value - MinValue) / (MaxValue - MinValue);
            // Clamped so values outside the range sit at the track's ends.
            vc = vc.Clamp(0, 1);
            x = x + vc * _SlidePix;

            var pt = new Vector2d(
                x + rad * Math.Sin(theta),
                _RadPix - rad * Math.Cos(theta));

            return pt;
        }

        /// <summary>
        /// Receives trace text from the drag and mouse-up handlers and discards it.
        /// </summary>
        private void W(string s)
        {
        }

    }
}
