/*
 * Draws an on/off switch as a capsule track with a round knob at its left end when off and its
 * right end when on. A click flips On, redraws and raises Toggled, while SetValue changes the
 * state and redraws without raising it. The track fill is green when on and red when off. State
 * changes run inside DoAtSync, and each change rebuilds both shape groups and commits them
 * together.
 */
using System;
using System.Linq;
using ObservatoryLib.Drawing;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public class ToggleButton : ScreenStage
    {
        private const int _NPts = 100;
        private readonly double _RadPix;
        private readonly double _SlidePix;
        private Color _BordColor = Colors.DarkGray;
        private Color _KnobColor = Colors.LightGray;
        private Color _KnobEdgeColor = Colors.Black;
        private Color _OnColor = Colors.Green;
        private Color _OffColor = Colors.Red;

        /// <summary>
        /// One drawing holds the track shapes under _BkgdName and the knob shapes under _ForeName,
        /// so each group can be cleared separately.
        /// </summary>
        private readonly ScreenDrawing _Drawing = new ScreenDrawing(8, 2);
        private readonly Name _BkgdName;
        private readonly Name _ForeName;

        public event Action<bool> Toggled;

        public bool On { get; private set; }

        public ToggleButton(
            double radPix,
            double slidePix,
            bool on) : base(null)
        {
            _RadPix = radPix;
            _SlidePix = slidePix;

            On = on;

            PlaceChildLiteral(_Drawing, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            SetMinSize(2 * radPix + slidePix, 2 * radPix);
            _BkgdName = _Drawing.Actions.PickNames.Auto(1).Name;
            _ForeName = _Drawing.Actions.PickNames.Auto(2).Name;

            _Drawing.Actions.Click += Actions_Click;

            DoAtSync(() =>
            {
                UpdateDrawing();
            }
            );
            
        }

        /// <summary>
        /// Each click toggles, and the event receives the new state.
        /// </summary>
        private void Actions_Click(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
                {
                    On = !On;
                    UpdateDrawing();
                    Toggled?.FireAsync(On);
                }
            );            
        }

        public void SetValue(bool on)
        {
            DoAtSync(() =>
            {
                On = on;
                UpdateDrawing();
            }
            );
        }


        private void DrawBackground()
        {
            var col = On ? _OnColor : _OffColor;

            var theta = ObsMath.Linspace(0, 2 * Math.PI, _NPts).ToArray();
            // Angles below pi, the right half, are centred at the on position and the rest at the
            // off position, tracing a capsule. The full-radius outline is added in the border
            // colour, and a 0.9 radius one in the state colour after it.
            var xOutside = theta.ToArray(i => GetPoint(i, i < Math.PI, _RadPix));
            var bOutside = theta.ToArray(i => GetPoint(i, i < Math.PI, _RadPix*0.9));

            var pInside = new System.Collections.Generic.List<Vector2d>();
            var pOutside = new System.Collections.Generic.List<Vector2d>();
            // Fan triangles (0, j-1, j) from the first outline point fill each convex shape.
            for (var j = 2; j < theta.Length; j++)
            {
                pInside.Add(xOutside[0]);
                pInside.Add(xOutside[j - 1]);
                pInside.Add(xOutside[j]);

                pOutside.Add(bOutside[0]);
                pOutside.Add(bOutside[j - 1]);
                pOutside.Add(bOutside[j]);
            }

            _Drawing.Clear(_BkgdName);
            _Drawing.AddTris(pInside.ToArray(), _BordColor.ToObsColor(), name: _BkgdName);
            _Drawing.AddTris(pOutside.ToArray(), col.ToObsColor(), name: _BkgdName);
        }

        private void UpdateDrawing()
        {
            DrawBackground();
            DrawKnob();
            _Drawing.Commit();
        }

        /// <summary>
        /// The knob is a circle at the current end: a 0.9 radius disc in the edge colour is added
        /// first, then a 0.8 radius disc in the knob colour.
        /// </summary>
        private void DrawKnob()
        {
            var theta = ObsMath.TwoPiPhases(_NPts).ToArray();

            var xOutside = theta.ToArray(i => GetPoint(i, On, _RadPix * 0.8));
            var xInside = theta.ToArray(i => GetPoint(i, On, _RadPix * 0.9));

            var pInside = new System.Collections.Generic.List<Vector2d>();
            var pOutside = new System.Collections.Generic.List<Vector2d>();
            for (var j = 2; j < _NPts; j++)
            {
                pInside.Add(xInside[0]);
                pInside.Add(xInside[j - 1]);
                pInside.Add(xInside[j]);

                pOutside.Add(xOutside[0]);
                pOutside.Add(xOutside[j - 1]);
                pOutside.Add(xOutside[j]);
            }

            _Drawing.Clear(_ForeName);
            _Drawing.AddTris(pInside.ToArray(), _KnobEdgeColor.ToObsColor(), name: _ForeName);
            _Drawing.AddTris(pOutside.ToArray(), _KnobColor.ToObsColor(), name: _ForeName);
        }

        /// <summary>
        /// The circle centre is (_RadPix, _RadPix) when off and moves right by _SlidePix when on;
        /// theta 0 gives the point with the smallest y. For example, radPix 10, slidePix 12 and on
        /// give centre (22, 10).
        /// </summary>
        private Vector2d GetPoint(double theta, bool on, double rad)
        {
            var x = _RadPix;
            if (on)
            {
                x = x + _SlidePix;
            }

            var pt = new Vector2d(
                x + rad * Math.Sin(theta),
                _RadPix - rad * Math.Cos(theta));

            return pt;
        }
    }
}
