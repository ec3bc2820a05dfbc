/*
 * Builds a two-level colour settings menu: ColorSettingsMenu is a non-leaf expander that returns
 * no body and lists a colour bar item and a ColorRangeMenuItem as children, while
 * ColorRangeMenuItem is a leaf with no children whose body is a single-axis control bound to the
 * given ColorController.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class ColorRangeMenuItem : ExpanderButton
    {
        private SingleAxisControl<Real, D1> _Control;
        public ColorRangeMenuItem(ColorController colors) : base(ObsResourceType.ColorRange, "Color Range", true)
        {
            // Built once, so every MakeControlBody call returns the same control and its state
            // survives reopening the item.
            _Control = new SingleAxisControl<Real, D1>(new TypeFactory<Real>().GetValue, colors, D1.Only, "Color");
        }
        public override List<ExpanderButton> SubItems() => new List<ExpanderButton>();
        public override ScreenBase MakeControlBody() => _Control;
    }

    public class ColorSettingsMenu : ExpanderButton
    {
        private List<ExpanderButton> _SubItems = new List<ExpanderButton>();
        public ColorSettingsMenu(ColorController colors) : base(ObsResourceType.SeriesColors, "Color settings", false)
        {
            var colorBar = new ColorBarMenuItem();
            var colorRange = new ColorRangeMenuItem(colors);
            _SubItems.Add(colorBar);
            _SubItems.Add(colorRange);
        }

        public override List<ExpanderButton> SubItems() => _SubItems;
        /// <summary>
        /// The false leaf flag passed to the base makes InteractionMenu list SubItems rather than
        /// ask for a body.
        /// </summary>
        public override ScreenBase MakeControlBody() => null;
    }
}
