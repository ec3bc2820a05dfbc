/*
 * A stage that holds a ColumnOptionsButton at fractional position (1, 0) and an optional list of
 * string items. SetMenuOptions builds the list as a hidden canvas. Clicking the button toggles the
 * list, clicking an item raises ItemSelected with that string and hides the list, and any mouse
 * down on the stage hides it too. Every change to the menu runs inside DoAtSync.
 */
using System;

namespace ObservatoryLib
{
    public class ColumnOptionsControl : ScreenStage
    {
        ColumnOptionsButton _Button;
        ScreenCanvas _MenuItem;

        public ColumnOptionsControl()
            : base()
        {
            _Button = new ColumnOptionsButton(15);

            PlaceChildFractional(_Button, new Vector2d(1, 0), null, AlignmentType.High, AlignmentType.Low);
            
            _Button.Click += ColumnOptionsButton_Click;

            // Adds this control as the button's mouse-alive proxy, with the same arguments the
            // button gives itself.
            _Button.SetIsMouseAliveProxy(this, m => OnMouseAliveFunc(m, XYDistType.Both, 50, 200));

            Actions.MouseDownOccurred += Actions_MouseDownOccurred;
        }
        void Actions_MouseDownOccurred(MouseEventActivatedArgs obj)
        {
            DoAtSync(() =>
            {
                if(this._MenuItem != null)
                    this._MenuItem.IsVisible = false;
            });
        }

        void ColumnOptionsButton_Click(ScreenClickEventArgs obj)
        {
            DoAtSync(() =>
            {
                // Until SetMenuOptions has run there is no menu, so button clicks do nothing.
                if (_MenuItem == null)
                    return;

                _MenuItem.IsVisible = !_MenuItem.IsVisible;
            });
        }

        public void SetMenuOptions(params string[] items)
        {
            DoAtSync(() =>
            {
                // The old menu is removed first, so repeated calls replace the list rather than
                // stacking one list on another.
                if(_MenuItem != null)
                    this.RemoveChild(_MenuItem);

                ScreenStackPanel panel = new ScreenStackPanel("screenstackpanel", AlignmentType.Low, AlignmentType.Stretch);

                foreach(var i in items)
                {
                    // Each click handler captures its own item string, which is passed to
                    // ItemSelected when it fires.
                    var item = i;
                    var label =  new ScreenLabel(item, 16, true);

                    label.Click += (_) =>
                        {
                            if (ItemSelected != null)
                                ItemSelected(item);

                            _MenuItem.IsVisible = false;
                        };

                    panel.AddToStack(label);
                }

                _MenuItem = new ScreenCanvas(panel, ScreenBorder.DefaultDarkBorder("background default"));

                this.PlaceChildLiteral(_MenuItem, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low, 10);

                // A new menu starts hidden and appears on the next button click.
                _MenuItem.IsVisible = false;
            });
        }
        public event Action<string> ItemSelected;
    }
}
