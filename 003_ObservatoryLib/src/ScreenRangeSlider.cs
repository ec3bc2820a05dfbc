/*
 * Draws a horizontal two-knob range selector and turns mouse drags into Lower and Upper values
 * within [MinValue, MaxValue]. Every state change runs inside DoAtSync and ends in UpdateDrawing.
 * That method clears each named group of triangles and rebuilds the rounded track, the lower knob
 * as a left half-disc, the upper knob as a right half-disc and the bar between them. Values map to
 * pixels through GetX, and drag deltas map back through the slide length. RangeUpdated fires on
 * each drag step and once more on release, each time on a separate task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObservatoryLib
{
    public class ScreenRangeSlider : ScreenStage
    {
        public readonly double MinValue;
        public readonly double MaxValue;
        private readonly double _RadPix;
        private readonly double _SlidePix;
        private readonly ScreenDrawing _Drawing = new ScreenDrawing(8, 2);
        private readonly ScreenDrawing _HDrawing = new ScreenDrawing(8, 2);
        private readonly Name _BkgdName;
        private readonly Name _ForeLoName;
        private readonly Name _ForeHiName;
        private readonly Name _ForeName;
        public double? Lower;
        public double? Upper;

        public event Action<EventArgs> RangeUpdated;

        public ScreenRangeSlider(double minValue, double maxValue, double radPix, double slidePix, double? initialLower, double? initialUpper) : base(null)
        {
            this.MinValue = minValue;
            this.MaxValue = maxValue;
            this._RadPix = radPix;
            this._SlidePix = slidePix;
            this.Lower = initialLower;
            this.Upper = initialUpper;

            this.PlaceChildLiteral(_Drawing, Vector2d.Zero, AlignmentType.Low, AlignmentType.Low);
            this.PlaceChildLiteral(_HDrawing, Vector2d.Zero, AlignmentType.Low, AlignmentType.Low);
            // Width leaves one knob radius at each end of the slide, and height is one knob
            // diameter: radPix 10 and slidePix 300 give 320 by 20.
            this.SetMinSize(2 * radPix + slidePix, 2 * radPix);

            _HDrawing.SetActiveLayer(2);
            _BkgdName = Name.NewName();
            _ForeName = Name.NewName();
            // Knob names come from the drawing's pick names, so a drag's Id identifies which knob
            // was grabbed.
            _ForeLoName = _Drawing.Actions.PickNames.Auto(2).Name;
            _ForeHiName = _Drawing.Actions.PickNames.Auto(3).Name;

            this._Drawing.Actions.Drag += Actions_Drag;
            this._Drawing.Actions.MouseUpOccurred += Actions_MouseUpOccurred;
            // Both release notifications share one handler, which reports only while a drag is
            // active.
            this._Drawing.Actions.MouseUpReceived += Actions_MouseUpOccurred;
            this._Drawing.Actions.MouseEnterDirect += Actions_MouseEnterDirect;
            this._Drawing.Actions.MouseLeaveAny += Actions_MouseLeaveDirect;

            DoAtSync(() =>
            {
                UpdateDrawing();
            });
        }

        public void SetValues(double lower, double upper)
        {
            DoAtSync(() =>
            {
                Lower = lower;
                Upper = upper;
                UpdateDrawing();
            });
        }

        private bool _MouseOver;

        private void Actions_MouseLeaveDirect(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
            {
                _MouseOver = false;
                UpdateDrawing();
            });
        }

        private void Actions_MouseEnterDirect(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
            {
                _MouseOver = true;
                UpdateDrawing();
            });
        }

        private double _ValAtStart;
        private bool _DragIsLower;
        private bool _IsDragging;

        private void Actions_Drag(MouseDragEventArgs obj)
        {
            DoAtSync(() =>
            {
                // At the start of a drag, this records which knob moves and its value; later
                // deltas are measured from that value rather than accumulated.
                if (obj.IsResetting)
                {
                    // Any drag whose Id is not the lower knob's name moves Upper.
                    _DragIsLower = obj.Id == this._ForeLoName;
                    _ValAtStart = _DragIsLower ? (Lower.Value) : (Upper.Value);
                    _IsDragging = true;
                }
                // Pixels become a fraction of the slide, then a fraction of the range. With range
                // 0 to 10, slidePix 300, a start of 4 and a 60-pixel drag, the value is 4 + 0.2 *
                // 10 = 6. The result is clamped to the range and never passes the other knob.
                var deltaFrac = obj.DragDelta.X / _SlidePix;
                var val = VectorExtensions.Clamp(_ValAtStart + deltaFrac * (MaxValue - MinValue), MinValue, MaxValue);
                if (_DragIsLower) Lower = Math.Min(val, Upper ?? MaxValue);
                else Upper = Math.Max(val, Lower ?? MinValue);
                var args = new EventArgs(this, Lower ?? MinValue, Upper ?? MaxValue, true);
                // The args are built before dispatch, so handlers see this step's values, and the
                // handlers run outside the DoAtSync callback.
                Task.Run(() => RangeUpdated?.Invoke(args));
                UpdateDrawing();
            });
        }

        private void Actions_MouseUpOccurred(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
            {
                // Only a release that ends a drag of a knob reports; other releases in the
                // window reach this handler too.
                if (!_IsDragging) return;
                var args = new EventArgs(this, Lower ?? MinValue, Upper ?? MaxValue, isStillDragging: false);
                _IsDragging = false;
                Task.Run(() => RangeUpdated?.Invoke(args));
            });
        }

        private void UpdateDrawing()
        {
            DrawBackground();
            DrawKnobs();
            _Drawing.Commit();
        }

        private void DrawKnobs()
        {
            var lo = Lower;
            var hi = Upper;

            // Both knobs use the knob color, switching to light red (lower) and light green
            // (upper) while hovered or dragged.
            IColor colorHi = ConversionExtensions.ToObsColor(_KnobColor);
            IColor colorLo = ConversionExtensions.ToObsColor(_KnobColor);
            if (_MouseOver || _IsDragging)
            {
                colorLo = ConversionExtensions.ToObsColor(Colors.LightRed);
                colorHi = ConversionExtensions.ToObsColor(Colors.LightGreen);
            }

            _Drawing.Clear(_ForeLoName);
            if (lo.HasValue)
            {
                var val = lo.Value;
                // Angles from π to 2π have a negative sine, so the points fall left of the knob
                // centre and the lower knob becomes a left half-disc. Its 25 points fan into 23
                // triangles. The black outer disc under a 0.85-radius fill leaves an edge ring.
                var ths = ObsMath.Linspace(Math.PI, Math.PI * 2, _NPts / 2).ToArray();
                var outer = ths.Select(i => GetPoint(i, val, _RadPix * _RadOuter)).ToArray();
                var inner = ths.Select(i => GetPoint(i, val, _RadPix * _RadInner)).ToArray();
                _Drawing.SetActiveLayer(3);
                _Drawing.AddTris(FanTriangles(outer), ConversionExtensions.ToObsColor(_KnobEdgeColor), _ForeLoName);
                _Drawing.AddTris(FanTriangles(inner), colorLo, _ForeLoName);
            }

            _Drawing.Clear(_ForeHiName);
            if (hi.HasValue)
            {
                var val = hi.Value;
                // Angles from 0 to π put the upper knob's points to the right, making a right
                // half-disc.
                var ths = ObsMath.Linspace(0, Math.PI, _NPts / 2).ToArray();
                var outer = ths.Select(i => GetPoint(i, val, _RadPix * _RadOuter)).ToArray();
                var inner = ths.Select(i => GetPoint(i, val, _RadPix * _RadInner)).ToArray();
                _Drawing.SetActiveLayer(3);
                _Drawing.AddTris(FanTriangles(outer), ConversionExtensions.ToObsColor(_KnobEdgeColor), _ForeHiName);
                _Drawing.AddTris(FanTriangles(inner), colorHi, _ForeHiName);
            }

            _Drawing.Clear(_ForeName);
            if (lo.HasValue & hi.HasValue)
            {
                // The bar joins the knobs with a thin edge strip along the top (theta 0) and the
                // bottom (theta π) between the inner and outer radii, each strip made of two
                // triangles. A centre fill spans the inner top and bottom points.
                var radLo = _RadPix * _RadInner;
                var radHi = _RadPix * _RadOuter;
                var loTopIn = GetPoint(0, lo.Value, radLo);
                var loTopOut = GetPoint(0, lo.Value, radHi);
                var hiTopIn = GetPoint(0, hi.Value, radLo);
                var hiTopOut = GetPoint(0, hi.Value, radHi);
                var loBotIn = GetPoint(Math.PI, lo.Value, radLo);
                var loBotOut = GetPoint(Math.PI, lo.Value, radHi);
                var hiBotIn = GetPoint(Math.PI, hi.Value, radLo);
                var hiBotOut = GetPoint(Math.PI, hi.Value, radHi);
                Vector2d[] edge = new Vector2d[]
                {
                    loTopIn, loTopOut, hiTopOut, loTopIn, hiTopOut, hiTopIn,
                    loBotIn, loBotOut, hiBotOut, loBotIn, hiBotOut, hiBotIn
                };
                Vector2d[] center = new Vector2d[]
                {
                    loTopIn, hiTopIn, hiBotIn, loTopIn, hiBotIn, loBotIn
                };
                _Drawing.SetActiveLayer(3);
                _Drawing.AddTris(edge, ConversionExtensions.ToObsColor(_KnobEdgeColor), _ForeName);
                _Drawing.AddTris(center, ConversionExtensions.ToObsColor(_KnobColor), _ForeName);
            }
        }

        private void DrawBackground()
        {
            var ths = ObsMath.TwoPiPhases(_NPts).ToArray();
            // Angles below π use the MaxValue centre and the rest use the MinValue centre, so two
            // half-circles of half the knob radius join into one rounded track along the whole
            // slide.
            var pts = ths.Select(i => GetPoint(i, i < Math.PI ? MaxValue : MinValue, _RadPix * _RadBkgd)).ToArray();
            this._Drawing.Clear(_BkgdName);
            this._Drawing.SetActiveLayer(1);

            this._Drawing.AddTris(FanTriangles(pts), ConversionExtensions.ToObsColor(_BackColor), _BkgdName);
        }

        /// <summary>
        /// Triangulates a polygon as a fan from its first point, which suits the convex shapes
        /// drawn here. n points yield n - 2 triangles as 3(n - 2) vertices, and fewer than 3 points
        /// yield none.
        /// </summary>
        private static Vector2d[] FanTriangles(Vector2d[] pts)
        {
            var tris = new List<Vector2d>();
            for (int i = 2; i < pts.Length; i++)
            {
                tris.Add(pts[0]);
                tris.Add(pts[i - 1]);
                tris.Add(pts[i]);
            }
            return tris.ToArray();
        }

        /// <summary>
        /// Theta 0 points straight up from the centre line at y = _RadPix, and the angle turns
        /// clockwise on screen because x adds sin and y subtracts cos.
        /// </summary>
        private Vector2d GetPoint(double theta, double value, double rad)
        {
            var px = GetX(value);
            return new Vector2d(px + rad * Math.Sin(theta), _RadPix - rad * Math.Cos(theta));
        }

        /// <summary>
        /// Maps a value to the knob centre X, clamped to the slide. With radPix 10, slidePix 300,
        /// range 0 to 10 and value 2.5, the result is 10 + 0.25 * 300 = 85.
        /// </summary>
        private double GetX(double value)
        {
            var px = _RadPix;
            var frac = (value - MinValue) / (MaxValue - MinValue);
            frac = VectorExtensions.Clamp(frac, 0, 1);
            px += frac * _SlidePix;
            return px;
        }

        /// <summary>
        /// Payload of RangeUpdated: IsStillDragging is true for drag steps and false for the final
        /// report on release.
        /// </summary>
        public class EventArgs
        {
            public readonly ScreenRangeSlider Sender;
            public readonly double Lower;
            public readonly double Upper;
            public readonly bool IsStillDragging;

            public EventArgs(
                ScreenRangeSlider sender,
                double lower, double upper, bool isStillDragging
                )
            {
                this.Sender = sender;
                this.Lower = lower;
                this.Upper = upper;
                this.IsStillDragging = isStillDragging;
            }
        }

        #region draw settings
        private ObservatoryLib.Drawing.Color _BackColor = Colors.Gray;
        private ObservatoryLib.Drawing.Color _KnobColor = Colors.LightGray;
        private ObservatoryLib.Drawing.Color _KnobEdgeColor = Colors.Black;
        private const int _NPts = 50;
        private const int _NPtsLo = _NPts;
        private const double _RadOuter = 1;
        private const double _RadInner = 0.85;
        private const double _RadBkgd = 0.5;
        #endregion
    }
}
