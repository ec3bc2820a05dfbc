/*
 * Provides colour-related menu widgets. ColorPickerButton is a swatch button that opens a
 * ScreenColorPicker over itself. When a colour is chosen it updates the swatch, removes the picker
 * and raises ColorChanged. ColorPickerLabel puts a text label beside such a swatch and re-raises
 * its event, so a chosen colour travels from picker to button to label. ColorMapDrawing paints a
 * ColorMap as a strip of gradient quads and rebuilds the strip whenever the map is replaced. The
 * two ExpanderButton items return the same body object on every call and have no sub-items.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ColorBarMenuItem : ExpanderButton
    {
        /// <summary>
        /// Built once and returned by every MakeControlBody call, so the checkbox keeps its state
        /// across expansions.
        /// </summary>
        ScreenStackPanel _Panel = new ScreenStackPanel("screenstackpanel",
            AlignmentType.Low, AlignmentType.Stretch);

        public ColorBarMenuItem() : base(ObsResourceType.ColorBar, "Color Bar", true)
        {
            var cb = new ScreenCheckBox("Hide Color Bar", true);
            cb.Checked += this.ShowHideColorBarChecked;
            cb.SetPadding(0);
            _Panel.AddToStack(cb);

            var unimp = new ScreenLabel("[Not yet supported]", 16);
            unimp.SetPadding(0);
            _Panel.AddToStack(unimp);
        }

        public override List<ExpanderButton> SubItems()
        {
            return new List<ExpanderButton>();
        }

        public override ScreenBase MakeControlBody()
        {
            return _Panel;
        }

        private void ShowHideColorBarChecked(bool obj)
        {
            OConsole.WriteLine("Not implemented");
        }
    }

    public class ColorPickerButton : ScreenStage
    {
        private Vector2d _Size;
        private ScreenButton _Button;
        private ScreenColorPicker _Picker;
        /// <summary>
        /// Null means no colour is chosen; only SetColor or construction can set null, because the
        /// picker reports a non-null Color.
        /// </summary>
        public Drawing.Color? SelectedColor { get; private set; }

        public void SetColor(Drawing.Color? color)
        {
            this.DoAtSync(() => {
                SelectedColor = color;
                _Button.SetForeground(GetForeground(_Size, color));
            });
        }

        /// <summary>
        /// Null gets a four-colour faint quad so it reads as "no colour"; any other colour gets a
        /// solid quad of that colour.
        /// </summary>
        private static Screen1Quad GetForeground(Vector2d size, Drawing.Color? color)
        {
            if (color == null)
            {
                return new Screen1Quad(size, Colors.FaintGray, Colors.FaintRed,
                    Colors.FaintBlue, Colors.FaintGreen, null, "quad1");
            }
            else
            {
                return new Screen1Quad(size, color.Value, null, "quad1");
            }
        }

        public ColorPickerButton(Vector2d size, Drawing.Color? color) : base(null)
        {
            this._Size = size;
            this.SelectedColor = color;
            _Button = new ScreenButton(GetForeground(size, color), ScreenBorder.SelectableWhite());

            this.PlaceChildLiteral(_Button, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            // The minimum size adds the button's padding and margin to the swatch size, so the
            // swatch is not clipped.
            SetMinSize(_Size + _Button.Padding.Size() + _Button.Margin.Size());

            _Button.Click += LaunchColorPicker;
        }

        /// <summary>
        /// A new picker is made on every click and seeded with the current colour, or blue when
        /// none is set. It is placed at the stage origin so it covers the swatch.
        /// </summary>
        private void LaunchColorPicker(MouseEventArgs e)
        {
            this.DoAtSync(() =>
            {
                _Picker = new ScreenColorPicker(this.SelectedColor != null ? this.SelectedColor.Value : Colors.Blue);
                _Picker.ColorSelected += OnColorChanged;
                PlaceChildLiteral(_Picker, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low,10);
            });
        }

        public event Action<Drawing.Color> ColorChanged;
        /// <summary>
        /// Runs through DoAtSync so the swatch update, the picker removal and the event happen
        /// together. The picker is removed only after a colour has been selected.
        /// </summary>
        private void OnColorChanged(Drawing.Color newColor)
        {
            this.DoAtSync(() =>
            {
                SetColor(newColor);
                RemoveChild(_Picker);

                if (ColorChanged != null)
                    ColorChanged(newColor);
            });
        }
    }

    public class ColorPickerLabel : ScreenStackPanel
    {
        private ColorPickerButton _Button;
        private string _Label;
        private double? _Length;
        public Drawing.Color? SelectedColor { get => _Button.SelectedColor; }

        public ColorPickerLabel(string label, Drawing.Color? color,
            double? length = null) : base("colorpickerbutton",
                AlignmentType.Low, AlignmentType.Center)
        {
            _Label = label;
            _Length = length;
            MakeLayout(color);
        }

        /// <summary>
        /// Builds a horizontal row: a text label, then a 50 by 20 swatch. A fractional length is
        /// rounded up, so 72.3 becomes a minimum width of 73.
        /// </summary>
        private void MakeLayout(Drawing.Color? color)
        {
            this._Button = new ColorPickerButton(new Vector2d(50, 20), color);
            this._Button.ColorChanged += OnColorChanged;

            this.IsHorizontal = true;

            var textbox = new ScreenLabel(_Label, 16);
            if (_Length != null)
                textbox.SetMinWidth((int)Math.Ceiling(_Length.Value));
            this.AddToStack(textbox);
            this.AddToStack(_Button);
        }

        public event Action<Drawing.Color> ColorChanged;
        private void OnColorChanged(Drawing.Color newColor)
        {
            if (ColorChanged != null)
                ColorChanged(newColor);
        }
    }

    /// <summary>
    /// Draws a colour map as a strip _Length long and _Width thick, horizontally or vertically.
    /// </summary>
    public class ColorMapDrawing : ScreenCanvas
    {
        private ColorMap _Map;
        private bool _IsHorizontal;
        private double _Length;
        private double _Width;
        private ScreenStage _Source = new ScreenStage(null);

        public ColorMapDrawing(ColorMap map, bool isHoriztonal, double length,
            double width) : base(null, null, "colormapdrawing" + map.Map.ToString())
        {
            this._Map = map;
            this._IsHorizontal = isHoriztonal;
            this._Length = length;
            this._Width = width;

            UpdateForeground();

            this.Init(_Source,
                ScreenBorder.SelectableWhite());
        }

        /// <summary>
        /// Replaces the map and redraws; the length, thickness and orientation stay fixed.
        /// </summary>
        public void Update(ColorMap map)
        {
            this._Map = map;
            UpdateForeground();
        }

        /// <summary>
        /// Draws one quad per adjacent pair of stops, from fracLo to fracHi along the strip. The
        /// first and last fractions are forced to 0 and 1 so the strip is always filled end to end.
        /// Example: a horizontal 200 by 20 strip with stops at 0.1, 0.5 and 0.9 gets quads spanning
        /// x 0 to 100 and 100 to 200. A map with fewer than two stops draws nothing.
        /// </summary>
        private void UpdateForeground()
        {
            // Update size.
            if (_IsHorizontal)
                _Source.SetMinSize(new Vector2d(_Length, _Width));
            else
                _Source.SetMinSize(new Vector2d(_Width, _Length));

            // Size vector and increment.
            var size = _IsHorizontal ? new Vector2d(_Length, 0) : new Vector2d(0, _Length);
            var inc = _IsHorizontal ? new Vector2d(0, _Width) : new Vector2d(_Width, 0);

            // Rebuild each edition.
            _Source.ClearChildren();

            for (int i = 0; i < _Map.Interp.Count - 1; i++)
            {
                var fracLo = _Map.Interp[i].Key;
                var fracHi = _Map.Interp[i + 1].Key;
                var ColorLo = _Map.Interp[i].Value.ToColor();
                var ColorHi = _Map.Interp[i + 1].Value.ToColor();

                if (i == 0)
                    fracLo = 0;
                if (i == _Map.Interp.Count - 2)
                    fracHi = 1;

                Screen1Quad quad;
                // A segment of zero length is skipped with only a warning, leaving no quad for it.
                if (fracLo == fracHi)
                {
                    OConsole.WriteLine("WARNING: fracLo = fracHi");
                }
                else
                {
                    // Corners go lower-edge start, upper-edge start, upper-edge end, lower-edge
                    // end, so each edge blends from ColorLo to ColorHi.
                    quad = new Screen1Quad(
                        new Point2(size * fracLo, ColorLo),
                        new Point2(size * fracLo + inc, ColorLo),
                        new Point2(size * fracHi + inc, ColorHi),
                        new Point2(size * fracHi, ColorHi),
                        null, "quad1");
                    _Source.PlaceChildLiteral(quad, new Vector2d(0, 0), 
                        AlignmentType.Low,
                        AlignmentType.Low);
                }
            }
        }
    }

    public class ColorMapMenuItem : ExpanderButton
    {
        ColorMapMenuItemContent _Content;
        public ColorMapMenuItem(ColorViewManager presenter) :
            base(ObsResourceType.ColorMap, "Color Map", true)
        {
            // The content is built once from the presenter and returned by every MakeControlBody
            // call.
            _Content = new ColorMapMenuItemContent(presenter);
        }

        public override List<ExpanderButton> SubItems()
        {
            return new List<ExpanderButton>();
        }

        public override ScreenBase MakeControlBody()
        {
            return _Content;
        }
    }

}
