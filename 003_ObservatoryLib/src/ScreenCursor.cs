/*
 * Draws a text cursor as a 2-wide vertical bar plus a translucent highlight that spans from the
 * cursor to a second X position. Position and activity are set under the _Baton lock, and a lazily
 * created repeating timer toggles the bar's visibility while the cursor is active. Each change
 * requests a relayout, where both quads are sized from the stored fields.
 */
using System.Numerics;

namespace ObservatoryLib
{
    public class ScreenCursor : ScreenStage
    {
        /// <summary>
        /// Create a cursor without adding it to any parent.
        /// </summary>
        public ScreenCursor(double height, string name = "cursor")
            : base(name)
        {
            _Height = height;
            var quadLine = Screen1Quad.Stretchy(CursorColor);
            var quadHighlight = Screen1Quad.Stretchy(HighlightColor);
            quadLine.IsVisible = false;
            quadHighlight.IsVisible = false;
            // The add order matters: CursorLine reads child 0 and CursorHighLight reads child 1.
            this.AddScreenChild(quadLine);
            this.AddScreenChild(quadHighlight);

        }
        private double _Height;
        private double _X;
        private double _HighLightX;

        private bool _IsActive;
        private bool _IsCursorOn;
        public void SetHorizontalPosition(double x, double highlightX)
        {
            lock (_Baton)
            {
                _X = x;
                _HighLightX = highlightX;
                // Moving the cursor shows the bar again and restarts the timer, so the blink phase
                // begins afresh after every move.
                _IsCursorOn = _IsActive;
                this.OnSourceUpdatedInternally();
                if (_BlinkTimer != null) _BlinkTimer.Start();
            }
        }

        private void CreateTimer()
        {
            _BlinkTimer = new ObsTimer();
            _BlinkTimer.SetInterval(200);
            _BlinkTimer.AutoReset = false;
            _BlinkTimer.Elapsed += _BlinkTimer_Elapsed;
        }
        private ITimer _BlinkTimer;
        public void SetActive(bool active)
        {
            lock (_Baton)
            {
                if (_BlinkTimer == null) CreateTimer();
                _IsActive = active;
                _IsCursorOn = active;
                if (active)
                {
                    _BlinkTimer.AutoReset = true;
                    _BlinkTimer.Start();
                }
                else
                {
                    // With AutoReset off, the timer stops after at most one more tick, and the bar
                    // stays hidden because _IsActive is now false.
                    _BlinkTimer.AutoReset = false;
                }
                this.OnSourceUpdatedInternally();
            }
        }

        private Screen1Quad CursorLine { get { return this._Children[0] as Screen1Quad; } }
        private Screen1Quad CursorHighLight { get { return this._Children[1] as Screen1Quad; } }

        public static ObservatoryLib.Drawing.Color CursorColor = Colors.Black;
        public static ObservatoryLib.Drawing.Color HighlightColor = ObservatoryLib.Drawing.Color.FromArgb(50, Colors.Green);

        public override void Synchronize()
        {
            base.Synchronize();
        }
        public override void LayoutAndSerialize(
            int baseLayer,
            Vector2d location, Vector2d size)
        {
            CursorLine.IsVisible = _IsCursorOn;
            CursorLine.LayoutAndSerialize(CursorLine.LayerAboveParent + baseLayer,
                location + new Vector2d(_X, 0), new Vector2d(2, _Height));
            // The highlight shows only when the two positions differ. It starts at the smaller X,
            // has width |X - highlight X|, and sits 2 above the bar and 5 taller. X 10 and 40 give
            // a box at 10 with width 30.
            CursorHighLight.IsVisible = _X != _HighLightX;
            CursorHighLight.LayoutAndSerialize(CursorHighLight.LayerAboveParent + baseLayer, location + new Vector2d(System.Math.Min(_X, _HighLightX), -2),
                new Vector2d(System.Math.Abs(_X - _HighLightX), _Height + 5));
            DoneSerializing(baseLayer, location, size);
        }

        private void _BlinkTimer_Elapsed()
        {
            var doSync = false;
            var old = _IsCursorOn;
            // The bar turns on only while the cursor is active, and a relayout is requested only
            // when visibility actually changes.
            _IsCursorOn = !_IsCursorOn && _IsActive;
            if (_IsCursorOn != old) { doSync = true; }
            if (doSync) OnSourceUpdatedInternally();
        }
    }
}
