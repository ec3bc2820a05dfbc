/*
 * Shows the live state of the mouse and keyboard: a drawn mouse outline whose buttons and wheel
 * light up, plus fading labels for clicks, scrolling, held keys and the last released key. The
 * constructor draws the static outline, places the drawing and the labels at fixed pixel offsets,
 * and subscribes to Actions events. Each highlight is a shape tagged with its own Name on one
 * ScreenDrawing, buttons on layer 4 and the wheel on layer 5, so one can be cleared without
 * touching the rest. The left highlight follows the button state, and the right and wheel
 * highlights clear when their labels start fading.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;
using System;
using System.Collections.Generic;
using System.Linq;


namespace ObservatoryLib
{
    public class InputVisualizer: ScreenStage
    {
        ScreenFadingLabel _KeysPressedLabel = new ScreenFadingLabel("", 0.5, 1, 16);
        ScreenFadingLabel _LeftClickLabel = new ScreenFadingLabel("", 0.5, 1, 16);
        ScreenFadingLabel _RightClickLabel = new ScreenFadingLabel("", 0.5, 1, 16);
        ScreenFadingLabel _DblClickLabel = new ScreenFadingLabel("", 0.5, 1, 16);
        ScreenFadingLabel _WheelLabel = new ScreenFadingLabel("", 0.5, 1, 16);
        ScreenFadingLabel _KeysLabel = new ScreenFadingLabel("", 0.5, 1, 16);
        ScreenDrawing _MouseDrawing = new ScreenDrawing(8, 2);
        /// <summary>
        /// Names tagging each highlight so that Clear removes only that shape.
        /// </summary>
        Name _LeftMouseId = Name.NewName();
        Name _RightMouseId = Name.NewName();
        Name _WheelMouseId = Name.NewName();


        public InputVisualizer() : base(null)
        {
            DrawMouseBackground();
            PlaceChildLiteral(_MouseDrawing, new Vector2d(0, 0));
            PlaceChildLiteral(_LeftClickLabel, new Vector2d(60, 10));
            PlaceChildLiteral(_DblClickLabel, new Vector2d(60, 30));
            PlaceChildLiteral(_RightClickLabel, new Vector2d(60, 50));
            PlaceChildLiteral(_WheelLabel, new Vector2d(60, 70));
            PlaceChildLiteral(_KeysLabel, new Vector2d(6, 90));
            PlaceChildLiteral(_KeysPressedLabel, new Vector2d(6, 110));
            // Large enough for the outline and the label rows, whose last one starts at y = 110.
            SetMinSize(new Vector2d(180, 140));
            Actions.KeyDownOccurred += _ => UpdateKeyLabel();
            Actions.KeyPressOccurred += _ => UpdateKeyLabel();
            Actions.KeyUpOccurred += _ => UpdateKeyLabel();
            Actions.MouseDownOccurred += UpdateMouse;
            Actions.MouseUpOccurred += UpdateMouse;
            Actions.MouseWheelOccurred += MouseWheeled;
            Actions.MouseDoubleClickOccurred += _ => _DblClickLabel.Reset("Double-click!");
            // Every MouseUpOccurred event also restarts the "Left-click" label; the same event
            // runs UpdateMouse too.
            Actions.MouseUpOccurred += _ => _LeftClickLabel.Reset("Left-click");
            // A right release lights the right button even though it is now up; the highlight
            // stays until the label starts fading.
            Actions.MouseUpRightOccurred += _ =>
            {
                DrawRightMouseButtonDown();
                _RightClickLabel.Reset("Right-click");
            };
            // Names only the key just released, while UpdateKeyLabel lists those still held.
            Actions.KeyUpOccurred += k => _KeysPressedLabel.Reset("Pressed: " + ActivationPrecondition.KeyString(k.KeyCode));
            // Right-button and wheel highlights clear when their labels start fading; the left
            // highlight instead follows the button state in UpdateMouse.
            _RightClickLabel.StartedFading += () => DoAtSync(()=>ClearRightMouseDown());
            _WheelLabel.StartedFading += () => DoAtSync(() => ClearMouseWheel());
        }

        /// <summary>
        /// Outline on layer 3: the upper half-circle is raised by s and the lower one lowered by s,
        /// and joined they form a rounded body 3 units tall. A crossbar at y = 0.2 and a vertical
        /// divider up to the top mark the two buttons.
        /// </summary>
        void DrawMouseBackground()
        {
            var ser = _MouseDrawing;
            ser.SetActiveLayer(3);
            var s = 0.5;
            var quarterCircle = new List<Vector2d>();
            foreach(var x in ObsMath.Linspace(0,Math.PI, 100))
            {
                // Example: x = 0 gives (1, 0.5), which Scale turns into pixel (60, 42.5).
                quarterCircle.Add(new Vector2d(Math.Cos(x), Math.Sin(x) + s));
            }
            foreach(var x in ObsMath.Linspace(Math.PI, 2.0 * Math.PI, 100))
            {
                quarterCircle.Add(new Vector2d(Math.Cos(x), Math.Sin(x) - s));
            }
            quarterCircle = quarterCircle.Select(i => Scale(i)).ToList();
            var color = Colors.Black;
            ser.AddLineLoop(quarterCircle.ToArray(), color);

            var w = .2;
            var w0 = new Point2(Scale(new Vector2d(-1, w)), color);
            var w1 = new Point2(Scale(new Vector2d(1, w)), color);
            var h0 = new Point2(Scale(new Vector2d(0, w)), color);
            // s + 1 = 1.5 is the top of the outline, so the divider runs from the crossbar to the
            // top edge.
            var h1 = new Point2(Scale(new Vector2d(0, s + 1)), color);
            ser.AddLine(w0, w1);
            ser.AddLine(h0, h1);
        }

        void ClearLeftMouseDown()
        {
            _MouseDrawing.Clear(_LeftMouseId);
        }

        void ClearRightMouseDown()
        {
            _MouseDrawing.Clear(_RightMouseId);
        }

        void ClearMouseWheel()
        {
            _MouseDrawing.Clear(_WheelMouseId);
        }

        void DrawLeftMouseButtonDown()
        {
            DrawMouseButton(true);
        }

        void DrawRightMouseButtonDown()
        {
            DrawMouseButton(false);
        }

        /// <summary>
        /// Bar down the divider, green for up and red for down, on layer 5 so it draws over the
        /// button highlights.
        /// </summary>
        void DrawMouseWheel(bool isUp)
        {
            var col = isUp ? Colors.Green : Colors.Red;
            var ser = _MouseDrawing;
            ser.SetActiveLayer(5);
            var vertices = new List<Vector2d>();
            vertices.Add(new Vector2d(-0.1, 0.65));
            vertices.Add(new Vector2d(0.1, 0.65));
            vertices.Add(new Vector2d(0.1, -0.05));
            vertices.Add(new Vector2d(-0.1, -0.05));
            vertices = vertices.Select(i => Scale(i)).ToList();
            ser.AddQuad(vertices[0], vertices[1], vertices[2], vertices[3], col.ToObsColor(), _WheelMouseId, true);
        }

        /// <summary>
        /// Fills the top-left button: a 0.99-scaled quarter arc from the top (0, 1.485) to (-0.99,
        /// 0.495), then down to just above the crossbar at y = 0.21 and back to the divider. For
        /// the right button the x values are negated.
        /// </summary>
        void DrawMouseButton(bool isLeft)
        {
            var ser = _MouseDrawing;
            ser.SetActiveLayer(4);
            var s = 0.5;
            var semiCircle = new List<Vector2d>();
            foreach (var x in ObsMath.Linspace(Math.PI/2.0, Math.PI, 50))
            {
                semiCircle.Add(new Vector2d(0.99 * Math.Cos(x), 0.99 * (Math.Sin(x) + s)));
            }
            var r = 0.21;
            semiCircle.Add(new Vector2d(-0.99, r));
            semiCircle.Add(new Vector2d(-0.01, r));
            if (!isLeft)
            {
                semiCircle =
                    semiCircle.Select(i => new Vector2d(-i.X, i.Y)).ToList();
            }
            semiCircle = semiCircle.Select(i => Scale(i)).ToList();
            Name nm= isLeft? _LeftMouseId : _RightMouseId;
            var v0 = new List<Point2<Real, Real>>();
            var v1 = new List<Point2<Real, Real>>();
            var v2 = new List<Point2<Real, Real>>();
            var col = Colors.Blue;
            // Fan from the first point: 52 points give 50 triangles, each (point 0, point i + 1,
            // point i + 2).
            for(int i = 0; i<semiCircle.Count - 2; i++)
            {
                v0.Add(new Point2<Real, Real>((Real)semiCircle[0].X, (Real)semiCircle[0].Y, col));
                v1.Add(new Point2<Real, Real>((Real)semiCircle[i + 1].X, (Real)semiCircle[i + 1].Y, col));
                v2.Add(new Point2<Real, Real>((Real)semiCircle[i + 2].X, (Real)semiCircle[i + 2].Y, col));
            }
            ser.AddTris(v0.ToArray(), v1.ToArray(), v2.ToArray(), nm, true);
        }

        /// <summary>
        /// Maps outline units to pixels: y is flipped, 25 pixels per unit, offset (10, 30).
        /// Example: (0, 1.5) becomes (35, 17.5) and (0, -1.5) becomes (35, 92.5).
        /// </summary>
        static Vector2d Scale(Vector2d v)
        {
            return new Vector2d(v.X + 1, 1 - v.Y) * 25 + new Vector2d(10, 30);
        }

        void MouseWheeled(MouseEventArgs obj)
        {
            DoAtSync(() =>
            {
                // A Delta of zero counts as down.
                var s = "Scrolling " + (obj.Delta > 0 ? "up" : "down");
                _WheelLabel.Reset(s);
                DrawMouseWheel(obj.Delta > 0);
            });
        }

        /// <summary>
        /// The buttons as held when the event came: the left one lights while held, the right one
        /// too (its release lights it until its label fades).
        /// </summary>
        void UpdateMouse(MouseEventArgs obj)
        {
            // Read before queuing, unlike UpdateKeyLabel, which reads inside the queued action.
            var held = Inputs.CurrentHoldingState();
            DoAtSync(() =>
            {
                if (held.leftMouseButton)
                {
                    DrawLeftMouseButtonDown();
                }
                else
                {
                    ClearLeftMouseDown();
                }
                // There is no else branch: the right highlight is cleared only when its label
                // starts fading.
                if (held.RightMouseButton)
                {
                    DrawRightMouseButtonDown();
                }
            });
        }

        /// <summary>
        /// Joins the held keys with " | " and drops the trailing separator. Example: two keys K1
        /// and K2 give "Holding: K1 | K2"; no keys give "Holding: ".
        /// </summary>
        void UpdateKeyLabel()
        {
            DoAtSync(() =>
            {
                var holdingState = Inputs.CurrentHoldingState();
                var s = "";
                // The held keys are copied with ToList before iterating.
                foreach (var key in holdingState.holdingKeys.ToList())
                {
                    s += ActivationPrecondition.KeyString(key) + " | ";
                }
                if (s.Length > 0)
                {
                    s = s.Substring(0, s.Length - 3);
                }
                _KeysLabel.Reset("Holding: " + s);
            });
        }

      
    }
}
