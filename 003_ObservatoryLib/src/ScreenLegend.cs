using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Legend made of LegendElement rows, with a right-click menu and double-click settings; row
    /// changes go through DoAtSync.
    /// </summary>
    public class ScreenLegend : ScreenCanvas
    {
        public Vector2d BoxSize { get; private set; }

        public double FontSize { get; private set; }

        public ScreenLegend(Vector2d boxSize, double fontSize) : this(boxSize, fontSize, new List<Tuple<string, IColor>>())
        {
        }

        List<LegendElement> _Elements = new List<LegendElement>();

        ScreenStackPanel _MainStack = new ScreenStackPanel("screenstackpanel");
        RightClickMenu _Menu = new RightClickMenu();
        /// <summary>
        /// The settings: what a caller can set on a legend, its layout, as a check box shown by
        /// DisplayUIControl. Like the menu, it covers the plot and places the box in its pixels.
        /// </summary>
        ScreenStage _Settings = new ScreenStage();
        ScreenCheckBox _Horizontal = new ScreenCheckBox("Horizontal");
        ScreenCanvas _SettingsBox;

        SyncActionToken _AddToPlotsToken = new SyncActionToken("AddToPlots");
        /// <summary>
        /// A null or empty items list leaves the legend hidden; adding items later does not make it
        /// visible again.
        /// </summary>
        public ScreenLegend(Vector2d boxSize, double fontSize, List<Tuple<string, IColor>> items) : base(null, null, "canvas")
        {
            BoxSize = boxSize;
            this.FontSize = fontSize;

            // These handlers are attached to the inner stack, so clicks on the border area outside
            // it are not caught.
            _MainStack.Actions.MouseDoubleClickReceived += m => DisplayUIControl();
            _MainStack.Actions.RightClick += DisplayContextMenu;
            _MainStack.Actions.Drag += Drag;
            // The menu is a child of this canvas but starts hidden; it is shown only on
            // right-click.
            this.AddScreenChild(_Menu);
            _Menu.IsVisible = false;

            _Horizontal.Checked += SetLayoutHorizontal;
            _SettingsBox = new ScreenCanvas(_Horizontal, ScreenBorder.DefaultDarkBorder());
            _Settings.PlaceChild(_SettingsBox, Placement.OffScreen(), depth: 10);
            this.AddScreenChild(_Settings);
            _Settings.IsVisible = false;

            _Menu.AddItem(new RightClickMenu.Item("Legend Settings...", () => DisplayUIControl()));
            _Menu.AddItem(new RightClickMenu.Item("Hide", () => HideLegend()));

            // Any mouse-up inside the stack closes the menu, including the release after picking
            // an item.
            _MainStack.Actions.MouseUpOccurred += _ => _Menu.Hide();

            if (items != null)
            {
                foreach (var item in items)
                {
                    AddItem(item.Item1, item.Item2);
                }
            }

            Init(_MainStack, ScreenBorder.DefaultDarkBorder("background default"));

            if (items == null || items.Count == 0)
                IsVisible = false;
        }

        public List<Tuple<string, IColor>> GetAllItems()
        {
            return _Elements.Select(i => new Tuple<string, IColor>(i.Label, i.Color)).ToList();
        }
      
        public void AddItem(string label, double color)
        {
            AddItem(label, new RealColor(color));
        }
        public void AddItem(string label, Color color)
        {
            AddItem(label, new RealColor(color));
        }
        public void AddItem(string label, IColor color)
        {
            // Runs on the sync so that _Elements and the stack are changed together and stay in
            // the same order.
            DoAtSync(() =>
            {
                var item = new LegendElement(this.BoxSize, this.FontSize, label, color);
                _Elements.Add(item);
                _MainStack.AddToStack(item);
            });
        }

        public void SetLayoutHorizontal(bool horizontal)
        {
            DoAtSync(() => _MainStack.IsHorizontal = horizontal);
        }
        public bool IsHorizontal => _MainStack.IsHorizontal;

        void HideLegend()
        {
            DoAtSync(() => IsVisible = false);
        }

        public override Bounds<IColor> ColorMinMax()
        {
            return null;
        }
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // Re-hides the menu and the settings under the lock, in case they were left open
                // before the legend joined a new sync.
                _Menu.IsVisible = false;
                _Settings.IsVisible = false;
            }
        }

        /// <summary>
        /// Shows the settings just below the legend, or hides them if they are showing.
        /// </summary>
        public void DisplayUIControl()
        {
            DoAtSync(() =>
            {
                _Horizontal.SetIsChecked(IsHorizontal);
                var below = Location - _Sync.GetWindowArea(WindowAreaType.VizOnly).Min + new Vector2d(0, ContentSize().Y);
                _Settings.UpdatePlacement(_SettingsBox, Placement.Literal(below));
                _Settings.IsVisible = !_Settings.IsVisible;
            });
        }

        Vector2d _DragStartOffset;

        /// <summary>
        /// Dragging the legend moves it with the pointer: at the start of a drag its offset inside
        /// the parent stage is kept, and each move places it at that offset plus the drag delta.
        /// </summary>
        void Drag(MouseDragEventArgs m)
        {
            DoAtSync(() =>
            {
                var stage = Parent as ScreenStage;
                if (stage == null) return;
                if (m.IsResetting)
                    _DragStartOffset = Location - stage.Location;
                stage.UpdatePlacement(this, Placement.Literal(_DragStartOffset + m.DragDelta));
            });
        }

        void DisplayContextMenu(MouseEventIdArgs mouse)
        {
            // Shows the menu at the click, turned from window pixels into this plot's.
            DoAtSync(() => _Menu.Show(_Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(mouse.X, mouse.Y))));
        }
    }
}
