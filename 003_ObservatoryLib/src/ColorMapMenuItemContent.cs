/*
 * Offers a choice of colour map for the presenter: one radio per predefined ColorMapType, each
 * drawn as a preview strip, or a custom two-colour map set with low and high colour pickers and a
 * live preview. Choices are only kept locally in _Map, _CustomMap and _IsCustom. Nothing reaches
 * the presenter until Update is clicked, which sends the custom map or the last chosen standard
 * map depending on which mode is active.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ColorMapMenuItemContent : ScreenCanvas
    {
        private ColorViewManager _Presenter;
        private ColorMap _Map;
        private bool _IsCustom;
        private ColorMap _CustomMap;
        private ColorPickerLabel _LoPanel;
        private ColorPickerLabel _HiPanel;
        private ScreenRadioButton _StandardRadio;
        private List<IRadioButton> _StandardMapsRadios = new List<IRadioButton>();
        private ColorMapDrawing _CustomDrawing;

        public ColorMapMenuItemContent(ColorViewManager presenter) : base(null, null, "canvas")
        {
            _Presenter = presenter;
            _Map = _Presenter.Map;
            // _IsCustom starts from the presenter's current map and is later switched only by the
            // standard/custom radio handler.
            _IsCustom = _Map.Map == ColorMapType.Custom;
            _StandardRadio = new ScreenRadioButton("Use a standard color map", !_IsCustom);
            var customRadio = new ScreenRadioButton("Use a custom color map", _IsCustom);
            var toggle = new RadioButtonSet(_StandardRadio, customRadio);
            _StandardRadio.Checked += StandardCustomRadioClicked;
            customRadio.Checked += StandardCustomRadioClicked;
            var radioMap = new Dictionary<ScreenRadioButton, ColorMap>();
            var radioPanel = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
            foreach ( ColorMapType type in Enum.GetValues(typeof(ColorMapType)))
            {
                if (type == ColorMapType.Custom)
                    continue;//Custom is like... the opposite of the others.
                var selected = _Map.Map == type;
                // Each radio's Checked handler captures its own ColorMap instance, so checking it
                // stores exactly that map in _Map.
                var newMap = new ColorMap(type);

                var drawing = new ColorMapDrawing(newMap, true, 200, 20);
                drawing.SetPadding(0);
                var radio = new ScreenRadioButton(drawing, selected);
                radio.SetPadding(20,0,5,0);
                radio.Checked += (s) => UpdateMapFromStandardMap(newMap);
                _StandardMapsRadios.Add(radio);
                radioMap.Add(radio, newMap);
                radioPanel.AddToStack(radio);
            }
            // The standard-map radios get their own set, separate from the standard/custom pair
            // made above.
            var group = new RadioButtonSet(_StandardMapsRadios.ToArray());

            //custom
            if (_Map.Map == ColorMapType.Custom)
            {
                // An existing custom map seeds the editor; otherwise editing starts from a
                // blue-to-red map.
                _CustomMap = _Map;
            }
            else
            {
                _CustomMap = new ColorMap(Colors.Blue, Colors.Red);
            }
            _CustomDrawing = new ColorMapDrawing(_CustomMap, true, 200, 20);
            var customPanel = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Center);
            customPanel.AddToStack(_CustomDrawing);
            // The pickers start at the first and last interpolation entries, so the custom map
            // needs at least one entry or First/Last throw.
            _LoPanel = new ColorPickerLabel("Low", _CustomMap.Interp.First().Value.ToColor());
            _LoPanel.ColorChanged += OnCustomColorChanged;
            _HiPanel = new ColorPickerLabel("High", _CustomMap.Interp.Last().Value.ToColor());
            _HiPanel.ColorChanged += OnCustomColorChanged;
            var colorPickerPanel = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Center);
            colorPickerPanel.IsHorizontal = true;

            colorPickerPanel.AddToStack(_LoPanel);
            colorPickerPanel.AddToStack(ScreenSpacer.Horizontal(10));
            colorPickerPanel.AddToStack(_HiPanel);
            customPanel.AddToStack(colorPickerPanel);

            //update button
            var update = new ScreenButtonString("Update");
            var updateStack = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Low);
            updateStack.AddToStack(update);
            update.Click += update_Click;
            var mainPanel = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);
            mainPanel.AddToStack(_StandardRadio);
            mainPanel.AddToStack(radioPanel);
            mainPanel.AddToStack(customRadio);
            mainPanel.AddToStack(customPanel);
            mainPanel.AddToStack(updateStack);
            base.Init(mainPanel, ScreenBorder.DefaultDarkBorder("background default"));
        }

        /// <summary>
        /// Only _IsCustom is set here; _Map changes through the per-map radio handlers. Going back
        /// to standard with no map radio checked checks the first one, so standard mode is never
        /// left without a visible choice; going custom unchecks them all.
        /// </summary>
        private void StandardCustomRadioClicked(bool obj)
        {
            if (_StandardRadio.IsChecked)
            {
                if (!_StandardMapsRadios.Any(i => i.IsChecked))
                {
                    _StandardMapsRadios.First().SetIsChecked(true);
                }
                _IsCustom = false;
            }
            else
            {
                foreach (var i in _StandardMapsRadios) { i.SetIsChecked(false); }
                _IsCustom = true;
            }
        }

        private void OnCustomColorChanged(Drawing.Color obj)
        {
            // Rebuilds the custom map from both pickers' current colours, keeping the old map's
            // too-low, too-high, infinity and NaN colours, then redraws the preview. Both pickers
            // must hold a colour, since Value is read on each.
            DoAtSync(() =>
            {

                _CustomMap = new ColorMap(_LoPanel.SelectedColor.Value, _HiPanel.SelectedColor.Value, _CustomMap.TooLowColor, _CustomMap.TooHighColor, _CustomMap.NegInfColor, _CustomMap.PosInfColor, _CustomMap.NaNColor);
                _CustomDrawing.Update(_CustomMap);
            }, null, false);
        }

        private void UpdateMapFromStandardMap(ColorMap newMap)
        {
            _Map = newMap;
        }

        private void update_Click(MouseEventArgs obj)
        {
            // Example: in standard mode after checking a map radio, _Map is that radio's map and
            // it is what the presenter receives; in custom mode the last picker-built map is sent.
            var map = _IsCustom ? _CustomMap : _Map;
            _Presenter.SetColorMap(map);
        }
    }
}
