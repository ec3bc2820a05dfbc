/*
 * Serves as the backdrop of one plot: it hosts a right-click menu, a fading label that names
 * activated key actions, and a transparent blanket quad. The constructor subscribes to Actions so
 * that a right-click inside this plot's viewport opens the menu at the pointer, and any click or
 * press closes it. Clicks also record the pointer position. RegisterAction limits each action to
 * this plot, using that position when an activation carries none, and hooks key-guarantee changes,
 * which reset the other actions' guarantees and show or hide the blanket. The menu joins the sync
 * with this platform and leaves with it. Window resizes re-lay out the blanket.
 */
using ObservatoryLib.Drawing;
using ObservatoryLib.Forms;
using System;
using System.Collections.Generic;


namespace ObservatoryLib
{
    public class BackgroundInteractions: ScreenPlatform
    {
        /// <summary>
        /// Chooses between the window-area bounds and the full -1..1 range when the blanket is laid
        /// out on resize; ShowBlanket sets it to true whether it shows or hides.
        /// </summary>
        bool _ShowBlanket;
        /// <summary>
        /// Transparent quad kept hidden until a key guarantee of Yes calls ShowBlanket(true).
        /// </summary>
        Screen1Quad _BlanketChild = Screen1Quad.Stretchy(Colors.Transparent);
        /// <summary>
        /// Last left-click position, used by Predicate for activations without mouse coordinates,
        /// such as key presses.
        /// </summary>
        int _LastMouseClickX;
        int _LastMouseClickY;
        RightClickMenu _Menu = new RightClickMenu(null);
        ScreenFadingLabel _UpdateLabel = new ScreenFadingLabel("", 1);

        public BackgroundInteractions(string name)
        {
            SyncableName = name;
            IsVisible = true;
            Actions.RightClick += ShowMenu;
            Actions.Click += MouseClicked;
            // A press on anything that is not this background or its menu closes the menu too.
            Actions.MouseDownOccurred += m => _Menu.Hide();
            Actions.PickNames.AddManual(PickId.MissName);
            Actions.PickNames.AddManual(PickId.UnNamedName);
            // Added at layer -1 and given a layer offset of -1, so it sits behind the other
            // children.
            AddScreenChild(_BlanketChild, -1);
            _BlanketChild.IsVisible = false;
            _BlanketChild.AssignLayerOffset(-1);
            AddScreenChild(_Menu, -1);
            this.PlaceChildFractional(_UpdateLabel, new Vector2d(0, 1), alignH: AlignmentType.Low, alignV : AlignmentType.High);
        }

        /// <summary>
        /// Precondition attached to every registered action. Example: a key press carries no mouse
        /// position, so it is tested against the last click and fires only if that click was inside
        /// this plot.
        /// </summary>
        bool Predicate(ActivationPrecondition activation)
        {
            int checkerX;
            int checkerY;
            if (activation.MouseX.HasValue)
            {
                // When MouseX has a value, MouseY is read unchecked as well.
                checkerX = activation.MouseX.Value;
                checkerY = activation.MouseY.Value;
            }
            else
            {
                checkerX = _LastMouseClickX;
                checkerY = _LastMouseClickY;
            }
            return IsInsideThisPlot(checkerX, checkerY);
        }

        void MouseClicked(MouseEventActivatedArgs m)
        {
            _LastMouseClickX = m.X;
            _LastMouseClickY = m.Y;
            _Menu.Hide();
        }

        /// <summary>
        /// Tested first, so a right-click elsewhere closes an open menu rather than moving it.
        /// </summary>
        void ShowMenu(MouseEventActivatedArgs m)
        {
            if (!IsInsideThisPlot(m.X, m.Y))
            {
                // A right-click in another plot of the window opens that plot's menu only.
                _Menu.Hide();
                return;
            }
            _Menu.Show(ShiftMouseForViewport(m.X, m.Y));
        }

        Vector2d ShiftMouseForViewport(int x, int y)
        {
            // The camera's ViewPortTop counts from the bottom, as GL does.
            return _Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(x, y));
        }

        /// <summary>
        /// Flips the window y, counted from the top, to count from the bottom like ViewPortTop,
        /// then tests inclusive bounds. Example: with a window height of 600, y = 100 becomes 500,
        /// which is inside a viewport with top 300 and height 300.
        /// </summary>
        bool IsInsideThisPlot(int x, int y)
        {
            // A see-through plot drawn over others, such as a figure's full-window layer over its
            // panes, leaves the pointer and keys to the plots under it.
            if (_Sync.ClearColor == null && _Sync.HasPlotsUnder)
            {
                return false;
            }
            //to trace the math just sketch the geometry on paper
            y = _Sync.View.Camera.WindowHeight - y;
            if(x < _Sync.View.Camera.ViewPortLeft)
            {
                return false;
            }
            if(x > (_Sync.View.Camera.ViewPortLeft + _Sync.View.Camera.ViewPort.Width))
            {
                return false;
            }
            if(y < _Sync.View.Camera.ViewPortTop)
            {
                return false;
            }
            if(y > (_Sync.View.Camera.ViewPortTop + _Sync.View.Camera.ViewPort.Height))
            {
                return false;
            }
            return true;
                
        }

        /// <summary>
        /// The handlers and the precondition are attached before the action is registered, so its
        /// first activation is already filtered.
        /// </summary>
        public void RegisterAction(UserActionBase action)
        {
            action.KeyGuaranteeSet += action_KeyGuaranteeSet;
            action.WasActivated += action_WasActivated;
            action.AdditionalPrecondition(Predicate);
            Actions.Register(action);
        }

        /// <summary>
        /// Only key-triggered actions whose MenuInfo asks for it restart the label, with the
        /// action's ToString text.
        /// </summary>
        void action_WasActivated(UserActionBase action)
        {
            if (
                action.TriggerType == InputEventType.KeyPress ||
                action.TriggerType == InputEventType.KeyDown ||
                action.TriggerType == InputEventType.KeyUp)
            {
                if (action.MenuInfo.ShowStringWhenActivated)
                {
                    _UpdateLabel.Reset(action.ToString());
                }
            }
        }

        /// <summary>
        /// Yes gives every other action No and shows the blanket; No gives the others Neither and
        /// hides it; Neither moves only actions at No back to Neither. Example: A set to Yes turns
        /// B and C to No, and A set to Neither then returns them to Neither.
        /// </summary>
        void action_KeyGuaranteeSet(UserActionBase arg1, KeyStateGuarantee guarantee)
        {
            var allActions = Actions.GetAllActions();
            switch (guarantee)
            {
                case KeyStateGuarantee.Yes:
                    foreach (var action in allActions)
                    {
                        if (action != arg1)
                        {
                            action.Activation.KeyGuarantee = KeyStateGuarantee.No;
                        }
                    }
                    ShowBlanket(true);
                    break;
                case KeyStateGuarantee.No:
                    foreach (var action in allActions)
                    {
                        if (action != arg1)
                        {
                            action.Activation.KeyGuarantee = KeyStateGuarantee.Neither;
                        }
                    }
                    ShowBlanket(false);
                    break;
                case KeyStateGuarantee.Neither:
                    foreach (var action in allActions)
                    {
                        if (action.Activation.KeyGuarantee == KeyStateGuarantee.No)
                        {
                            action.Activation.KeyGuarantee = KeyStateGuarantee.Neither;
                        }
                    }
                    ShowBlanket(false);
                    break;
                default:
                    throw new Exception("unknown key state guarantee");
            }
        }

        /// <summary>
        /// Queued through DoAtSync so the visibility change happens at the next synchronization,
        /// not on the caller's thread.
        /// </summary>
        public void ShowBlanket(bool show)
        {
            DoAtSync(() =>
            {
                _BlanketChild.IsVisible = show;
                _ShowBlanket = true;
            });
        }

        /// <summary>
        /// Runs under _Baton. The menu is added as a separate item of the sync, and size updates
        /// start reaching the blanket from here on.
        /// </summary>
        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                _Sync.GetWindowArea(WindowAreaType.VizOnly);
                _Sync.WindowSizeUpdated += _Sync_WindowSizeUpdated;
                _Sync.AddItem(_Menu, true);
            }
        }

        /// <summary>
        /// The _Sync null check lets this run when the platform was never added. Unhooking comes
        /// before the base removal, which runs in either case.
        /// </summary>
        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                if (_Sync != null)
                {
                    _Sync.WindowSizeUpdated -= _Sync_WindowSizeUpdated;
                    _Sync.Remove(_Menu);
                }
                base.RemoveFromSync();
            }
        }

        /// <summary>
        /// Items are appended to the menu in call order.
        /// </summary>
        public void AddMenuItem(string label, Action onClick)
        {
            _Menu.AddItem(new RightClickMenu.Item(label, onClick));
        }

        /// <summary>
        /// Scales the screen area to the new window size; while _ShowBlanket is false the blanket
        /// spans -1 to 1 on both axes instead.
        /// </summary>
        void _Sync_WindowSizeUpdated(Size obj, RectangularArea screenArea)
        {
            DoAtSync(() =>
            {
                var a = screenArea.ScaleTo(obj);
                Vector2d min;
                Vector2d max;
                if (_ShowBlanket)
                {
                    min = a.Min;
                    max = a.Max;
                }
                else
                {
                    min = new Vector2d(-1, -1);
                    max = new Vector2d(1, 1);
                }
                _BlanketChild.LayoutAndSerialize(-1, min, max);
            });
        }
    }
}
