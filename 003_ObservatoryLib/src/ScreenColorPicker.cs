/*
 * Lets the user pick a colour from a grid of standard swatches in rows of six or by typing red,
 * green and blue values, with a bar at the bottom previewing the result. Every path ends in
 * OnColorSelected, which stores the colour and raises ColorSelected under _Baton, followed by
 * UpdateBottomBar. Picking a swatch copies its components into the boxes and checks Standard;
 * editing a box checks Custom. The initial mode depends on whether the starting colour is in the
 * standard list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class ScreenColorPicker: ScreenCanvas
    {
        public event Action<Color> ColorSelected;
        /// <summary>
        /// Handlers run while _Baton is held.
        /// </summary>
        private void OnColorSelected(Color color)
        {
            lock (_Baton)
            {
                _SelectedColor = color;
                ColorSelected?.Invoke(_SelectedColor);
            }
        }
        private Color _SelectedColor;
        private ScreenStackPanel _Panel;
        private ScreenRadioButton _StandardRadio;
        private ScreenRadioButton _CustomRadio;
        /// <summary>
        /// Lets a swatch click find its colour.
        /// </summary>
        private Dictionary<ScreenCanvas, Color> _CanvasColors = new Dictionary<ScreenCanvas, Color>();
        private NumericTextBox R;
        private NumericTextBox G;
        private NumericTextBox B;
        private ScreenCanvas _BottomRow;

        public bool CustomColorUpdated = false;
        public ScreenColorPicker(Color selected) : base(null, null, "colorpicker")
        {
            // Must be set before MakeAllControls, since the radios and the boxes read it.
            _SelectedColor = selected;
            MakeAllControls();
            var group = new RadioButtonSet(_StandardRadio, _CustomRadio);
            _StandardRadio.Checked += _StandardRadio_Checked;
            _CustomRadio.Checked += _CustomRadio_Checked;
            base.Init(_Panel, null);
        }

        private void MakeAllControls()
        {
            _StandardRadio = new ScreenRadioButton("Standard", _UsingStandardColors);
            _CustomRadio = new ScreenRadioButton("Custom", !_UsingStandardColors);
            var standardColorPanel = new ScreenStackPanel("colorstandardpanel", AlignmentType.Low, AlignmentType.Stretch);
            var allRows = new ScreenStackPanel("colorstandardrows", AlignmentType.Low, AlignmentType.Stretch);
            var row = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
            row.IsHorizontal = true;

            int rowSize = 0;
            foreach (var color in ColorHelper.StandardColors())
            {
                var someQuad = new Screen1Quad(new Vector2d(20, 20), color);
                var canvas = new ScreenCanvas(someQuad);
                canvas.SetBorderColorSet(Colors.White, Colors.Gray, Colors.Gray);
                row.AddToStack(canvas);
                canvas.Click += (ScreenClickEventArgs m) => { StandardColorSelected(canvas); };
                _CanvasColors.Add(canvas, color);
                // The row is flushed after its sixth swatch; 14 colours give rows of 6, 6 and 2,
                // the last added after the loop.
                if (++rowSize > 5)
                {
                    allRows.AddToStack(row);
                    row = new ScreenStackPanel("colorrow", AlignmentType.Low, AlignmentType.Stretch);
                    row.IsHorizontal = true;
                    rowSize = 0;
                }
            }
            // A full final row was already added inside the loop, leaving rowSize at 0 here.
            if (rowSize > 0)
            {
                allRows.AddToStack(row);
            }

            //custom color
            var customPanel = new ScreenStackPanel("colorcustomrow", AlignmentType.Low, AlignmentType.Stretch);
            customPanel.IsHorizontal = true;
            var StandardLabel = new ScreenLabel("RGB:");
            customPanel.AddToStack(StandardLabel);
            // The RGB boxes start at the selected colour.
            R = new NumericTextBox(_SelectedColor.R);
            R.SetMinWidth(32);
            G = new NumericTextBox(_SelectedColor.G);
            G.SetMinWidth(32);
            B = new NumericTextBox(_SelectedColor.B);
            B.SetMinWidth(32);
            var inputs = new List<NumericTextBox>() { R, G, B };
            foreach (var i in inputs)
            {
                i.TextChanged += (string s) =>
                {
                    SetSelectedColorFromCustom();
                };
                customPanel.AddToStack(i);
            }
            _BottomRow = new ScreenCanvas(MakeBottomBarColor(_SelectedColor));

            //main panel! Just a vertical stack panel does the trick.
            _Panel = new ScreenStackPanel("colorpickermain", AlignmentType.Low, AlignmentType.Stretch);
            _Panel.AddToStack(_StandardRadio);
            _Panel.AddToStack(allRows);
            _Panel.AddToStack(_CustomRadio);
            _Panel.AddToStack(customPanel);
            _Panel.AddToStack(_BottomRow);
        }

        private bool _UsingStandardColors => ColorHelper.StandardColors().Contains(_SelectedColor);
        private void SetSelectedColorFromCustom()
        {
            // If any box does not parse, nothing changes.
            if (!R.TryGetValue(out var newR))
                return;
            if (!G.TryGetValue(out var newG))
                return;
            if (!B.TryGetValue(out var newB))
                return;
            // Out-of-range entries are pulled to the byte range: 300 becomes 255, -5 becomes 0.
            newR = newR.Clamp(0, 255);
            newG = newG.Clamp(0, 255);
            newB = newB.Clamp(0, 255);
            OnColorSelected(Color.FromArgb((int)newR, (int)newG, (int)newB));
            _StandardRadio.SetIsChecked(false);
            _CustomRadio.SetIsChecked(true);
            UpdateBottomBar();
        }

        private Screen1Quad MakeBottomBarColor(Color c) =>  new Screen1Quad(new Vector2d(200, 20), c);

        private void StandardColorSelected(ScreenCanvas canvas)
        {
            StandardColorSelected(_CanvasColors[canvas]);
        }
        private void StandardColorSelected(Color color)
        {
            // The radios are set after the boxes are filled, so Standard is checked on return even
            // if filling the boxes reaches SetSelectedColorFromCustom, which checks Custom.
            R.ReplaceValue(color.R, true);
            G.ReplaceValue(color.G, true);
            B.ReplaceValue(color.B, true);
            _StandardRadio.SetIsChecked(true);
            _CustomRadio.SetIsChecked(false);
            OnColorSelected(color);
            UpdateBottomBar();
        }

        private void UpdateBottomBar()
        {
            ((_BottomRow.Foreground as Screen1Quad)).UpdateColor(_SelectedColor);
        }

        private void _CustomRadio_Checked(bool obj)
        {
            // Switching to custom re-reads the boxes; if they don't parse, the selection stays but
            // the bar is still refreshed.
            SetSelectedColorFromCustom();
            UpdateBottomBar();
        }

        private void _StandardRadio_Checked(bool obj)
        {
            // Switching to standard selects the first standard colour, replacing the previous
            // pick, while the boxes keep their values.
            OnColorSelected(ColorHelper.StandardColors().First());
            UpdateBottomBar();
        }
    }
}
