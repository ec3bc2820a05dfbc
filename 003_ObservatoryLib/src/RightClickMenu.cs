/*
 * Shows a pop-up menu of text items: each item becomes a label in a bordered stack, and a click on
 * it runs the item's action and then hides the menu. The menu starts invisible with its canvas
 * parked at (−100, −100), and Show makes it visible and moves the canvas to the requested point.
 */
using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class RightClickMenu : ScreenPlatform
    {
        public class Item
        {
            public string Label { get; private set; }
            public Action OnClick { get; private set; }
            public Item(string label, Action onClick)
            {
                Label = label;
                OnClick = onClick;
            }
        }
        List<Item> _Items;

        ScreenCanvas _MainCanvas;
        ScreenStackPanel _MainStack;

        public RightClickMenu(List<Item> items = null)
        {
            this.IsVisible = false;
            // The caller's list is kept by reference, so AddItem also appends to it.
            _Items = items;
            if (_Items == null) _Items = new List<Item>();
            _MainStack = new ScreenStackPanel();
            foreach (var item in _Items)
            {
                var label = new ScreenLabel(item.Label);
                label.SetPadding(0);
                label.Click += _ =>
                {
                    item.OnClick();
                    Hide();
                };
                _MainStack.AddToStack(label);
            }
            _MainCanvas = new ScreenCanvas(_MainStack, ScreenBorder.DefaultDarkBorder());

            PlaceChild(_MainCanvas, Placement.Literal(new Vector2d(-100, -100), AlignmentType.Low, AlignmentType.Low), depth: 10);
            
        }
        /// <summary>
        /// Opens the menu with its upper left at location, in the plot's pixels; where it would
        /// pass the plot's right or bottom edge, it opens to the left of or above location, whole.
        /// </summary>
        public void Show(Vector2d location) => DoAtSync(() =>
        {
            this.IsVisible = true;
            // Room left between the menu's far corner and the plot area's edge. For example a plot
            // 800 wide, location x 750 and a menu 120 wide give −70, so the menu aligns High and
            // opens to the left.
            var room = _Sync.GetWindowArea(WindowAreaType.VizOnly).SideLengths - location - _MainCanvas.ContentSize();
            UpdatePlacement(_MainCanvas, Placement.Literal(location, room.X < 0 ? AlignmentType.High : AlignmentType.Low, room.Y < 0 ? AlignmentType.High : AlignmentType.Low));
        });
        public void Hide() => DoAtSync(() =>
        {
            this.IsVisible = false;
        });
        /// <summary>
        /// Wires a new item the same way the constructor does and appends it to the bottom of the
        /// stack.
        /// </summary>
        public void AddItem(Item item) => DoAtSync(() =>
        {
            var label = new ScreenLabel(item.Label);
            label.SetPadding(0);
            label.Click += _ =>
            {
                item.OnClick();
                Hide();
            };
            _Items.Add(item);
            _MainStack.AddToStack(label);
        });
    }
}
