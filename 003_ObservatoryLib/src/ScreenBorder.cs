using System;
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// A filled rectangle with a border line of the given width along its inside edges, both
    /// coloured by the mouse-target state (idle, indirect, direct, mouse down). Inside a
    /// ScreenCanvas it follows the canvas's mouse state, so hovering anywhere over the canvas
    /// highlights it. The fill may be drawn as a gradient that darkens toward the bottom.
    /// </summary>
    public class ScreenBorder : ScreenBase
    {
        private TargetStateSet<Color> _FillColors;
        private TargetStateSet<Color> _BorderColors;
        private readonly double _BorderWidth;
        private bool _FillGradient;
        private double _AliveFactor = 1;

        private readonly Screen1Quad _Fill;
        /// <summary>
        /// Top, bottom, left and right edges; none when the width is zero.
        /// </summary>
        private readonly List<Screen1Quad> _Edges = new List<Screen1Quad>();

        private InteractionManager _StateSource;
        private MouseTarget _Target = MouseTarget.None;
        private bool _MouseDown;

        public ScreenBorder(string name, TargetStateSet<Color> fillColors, TargetStateSet<Color> borderColors, double borderWidth)
            : base(name)
        {
            _FillColors = fillColors;
            _BorderColors = borderColors;
            _BorderWidth = borderWidth;

            _Fill = Screen1Quad.Stretchy(fillColors.Idle);
            AddScreenChild(_Fill, -1, 0);
            if (borderWidth > 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    var edge = Screen1Quad.Stretchy(borderColors.Idle);
                    _Edges.Add(edge);
                    // The line is drawn over the fill.
                    AddScreenChild(edge, -1, 1);
                }
            }
            WatchMouseStateOf(Actions);
        }

        /// <summary>
        /// White fill with a thin dark line.
        /// </summary>
        public static ScreenBorder DefaultDarkBorder(string name = "")
        {
            return new ScreenBorder(name, new TargetStateSet<Color>(Colors.White), new TargetStateSet<Color>(Colors.DarkGray), 1);
        }

        /// <summary>
        /// White fill whose line shows when the mouse is over it.
        /// </summary>
        public static ScreenBorder SelectableWhite()
        {
            return new ScreenBorder("", new TargetStateSet<Color>(Colors.White), SelectableBorderWhite(), 2);
        }

        /// <summary>
        /// Plain white, no line.
        /// </summary>
        public static ScreenBorder White(string name = "")
        {
            return new ScreenBorder(name, new TargetStateSet<Color>(Colors.White), new TargetStateSet<Color>(Colors.White), 0);
        }

        /// <summary>
        /// Gray, darker under the mouse, black while pressed.
        /// </summary>
        public static TargetStateSet<Color> SelectableBorderDark()
        {
            return new TargetStateSet<Color>(Colors.Gray, Colors.DarkGray, Colors.Black);
        }

        /// <summary>
        /// White (unseen on white), gray under the mouse, blue while pressed.
        /// </summary>
        public static TargetStateSet<Color> SelectableBorderWhite()
        {
            return new TargetStateSet<Color>(Colors.White, Colors.Gray, Colors.Blue);
        }

        /// <summary>
        /// Transparent, faint blue under the mouse, light blue while pressed.
        /// </summary>
        public static TargetStateSet<Color> SelectableBorderTransparent()
        {
            return new TargetStateSet<Color>(Colors.Transparent, Colors.FaintBlue, Colors.LightBlue);
        }

        /// <summary>
        /// A transparent border with a line of the usual width, for canvases given no border, so
        /// their line colours can still be set.
        /// </summary>
        internal static ScreenBorder Transparent()
        {
            return new ScreenBorder("", new TargetStateSet<Color>(Colors.Transparent), new TargetStateSet<Color>(Colors.Transparent), 2);
        }

        /// <summary>
        /// Draws the fill as a gradient from the state's colour at the top to a darker one at the
        /// bottom.
        /// </summary>
        public void SetFillGradient(bool on)
        {
            DoAtSync(() =>
            {
                _FillGradient = on;
                ApplyColors();
            });
        }

        internal void SetBorderColors(TargetStateSet<Color> borderColors)
        {
            DoAtSync(() =>
            {
                _BorderColors = borderColors;
                ApplyColors();
            });
        }

        /// <summary>
        /// Colours by the mouse state of the given element's interactions (a canvas hands over its
        /// own) instead of this border's.
        /// </summary>
        internal void WatchMouseStateOf(InteractionManager source)
        {
            lock (_Baton)
            {
                if (_StateSource != null)
                {
                    _StateSource.MouseStateUpdated -= OnMouseStateChanged;
                    _StateSource.MouseDownOccurred -= OnMouseButtonChanged;
                    _StateSource.MouseUpOccurred -= OnMouseButtonChanged;
                }
                _StateSource = source;
                source.MouseStateUpdated += OnMouseStateChanged;
                source.MouseDownOccurred += OnMouseButtonChanged;
                source.MouseUpOccurred += OnMouseButtonChanged;
            }
        }

        private void OnMouseButtonChanged(MouseEventActivatedArgs m)
        {
            OnMouseStateChanged();
        }

        private void OnMouseStateChanged()
        {
            var source = _StateSource;
            var state = source.MouseTargetState;
            var target = state == null ? MouseTarget.None : state.MouseState;
            var down = source.HasMouseCapture;
            if (target == _Target && down == _MouseDown) return;
            DoAtSync(() =>
            {
                _Target = target;
                _MouseDown = down;
                ApplyColors();
            });
        }

        /// <summary>
        /// Fades the colours' alpha by the factor; the border handles its own quads so a
        /// transparent state stays transparent.
        /// </summary>
        protected override void OnAliveFactorChanged(double factor)
        {
            DoAtSync(() =>
            {
                _AliveFactor = factor;
                ApplyColors();
            });
        }

        private Color Faded(Color c)
        {
            return Color.FromArgb((int)Math.Round(c.A * _AliveFactor), c);
        }

        private void ApplyColors()
        {
            var fill = Faded(_FillColors.For(_Target, _MouseDown));
            if (_FillGradient)
            {
                var bottom = Faded(_FillColors.For(_Target, _MouseDown).Darken());
                _Fill.UpdateColor(fill, bottom, bottom, fill);
            }
            else
            {
                _Fill.UpdateColor(fill);
            }
            var line = Faded(_BorderColors.For(_Target, _MouseDown));
            foreach (var edge in _Edges)
            {
                edge.UpdateColor(line);
            }
        }

        public override Vector2d CalculateContentSize()
        {
            // Takes whatever box it is given.
            return new Vector2d(0, 0);
        }

        protected override void LayoutContent(int baseLayer, Vector2d location, Vector2d size)
        {
            _Fill.LayoutAndSerialize(baseLayer + _Fill.LayerAboveParent, location, size);
            if (_Edges.Count == 0) return;

            var w = Math.Min(_BorderWidth, Math.Min(size.X, size.Y) / 2);
            var boxes = new[]
            {
                Tuple.Create(location, new Vector2d(size.X, w)),
                Tuple.Create(location + new Vector2d(0, size.Y - w), new Vector2d(size.X, w)),
                Tuple.Create(location, new Vector2d(w, size.Y)),
                Tuple.Create(location + new Vector2d(size.X - w, 0), new Vector2d(w, size.Y)),
            };
            for (int i = 0; i < 4; i++)
            {
                _Edges[i].LayoutAndSerialize(baseLayer + _Edges[i].LayerAboveParent, boxes[i].Item1, boxes[i].Item2);
            }
        }
    }
}
