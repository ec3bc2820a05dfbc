/*
 * Drives a rectangle selection over the view. The drag action calls SetSelectionWindow, which
 * turns the drag into a screen-pixel rectangle stored in State.Roi and moves the phase to
 * Selecting. Synchronize then draws a pulsing translucent quad over that rectangle. Releasing the
 * mouse while Selecting moves the phase to SelectionPending and shows a right-click menu at the
 * rectangle's bottom-right corner. Any further mouse down, or mouse up while pending, cancels the
 * selection. Menu items added through AddMenuItem receive their name and the Roi current at the
 * moment they are clicked.
 */
using ObservatoryLib.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class SelectionManager : ScreenPlatform, IBackgroundInputRecipient
    {
        public SelectionState State;
        public UserActionBase DragAction;
        private RightClickMenu _Menu = new RightClickMenu(null);
        /// <summary>
        /// The highlight quad starts at 1 by 1; Synchronize resizes and moves it to the Roi while a
        /// selection is showing.
        /// </summary>
        private Screen1Quad _Quad = new Screen1Quad(new Vector2d(1, 1), Colors.Black, null, "quad1");

        public SelectionManager() : base()
        {
            this.PlaceChild(_Quad, Placement.Literal(new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low));
            this.PlaceChildFractional(_Menu, new Vector2d(0, 0), null, AlignmentType.Low, AlignmentType.Low);
            _Menu.IsVisible = false;

            this.DragAction = new UserActionMouseDrag(
                new ActivationPrecondition(true, HoldingState.LeftClickAndKeys(Keys.S)),
                "Select a a rectangular region of the screen",
                SetSelectionWindow,
                MenuItemInfo.Selection());


            this.State = SelectionState.FromDefault();
            this.State.Settings.Updated += this.OnSourceUpdatedInternally;

            Actions.MouseUpOccurred += OnMouseUp;
            Actions.MouseUpReceived += OnMouseUp;
            // A mouse down while a selection is pending cancels it, so clicking elsewhere
            // dismisses the menu.
            Actions.MouseDownOccurred += Actions_MouseDownOccurred;
        }

        private void Actions_MouseDownOccurred(MouseEventActivatedArgs obj)
        {
            if(State.Phase == SelectionPhase.SelectionPending)
            {
                CancelSelection();
            }
        }

        /// <summary>
        /// Both drag points are turned into screen pixels, and min and max are taken so a drag in
        /// any direction gives a positive width and height. Example: a drag from (300, 200) to
        /// (100, 50) gives left 100, top 50, width 200 and height 150.
        /// </summary>
        public void SetSelectionWindow(MouseDragEventArgs mouse)
        {
            this.DoAtSync(() => {
                Vector2d screenpixelHigh =
                    this._Sync.View.Camera.WindowPixelToScreenPixel(new Vector2d(mouse.X, mouse.Y));
                Vector2d screenpixelLow =
                    this._Sync.View.Camera.WindowPixelToScreenPixel(mouse.DragStart);

                // Relative to drawing
                RectangularSolid bounds =
                    this._Sync.View.VisibleVolumeData();
                Vector2d pixelLows =
                    this._Sync.ToPixels(bounds.Min);
                Vector2d pixelHighs =
                    this._Sync.ToPixels(bounds.Max);

                float top = (float)Math.Min(screenpixelHigh.Y, screenpixelLow.Y);
                float bottom = (float)Math.Max(screenpixelHigh.Y, screenpixelLow.Y);
                float left = (float)Math.Min(screenpixelHigh.X, screenpixelLow.X);
                float right = (float)Math.Max(screenpixelHigh.X, screenpixelLow.X);

                // In Y mode the drag's vertical extent is replaced by the pixel extent of the
                // visible data, so only the horizontal part of the drag counts; X mode does the
                // reverse.
                if (State.Mode == SelectionMode.Y)
                {
                    top = (float)pixelLows.Y;
                    bottom = (float)pixelHighs.Y;
                }
                else if (State.Mode == SelectionMode.X)
                {
                    left = (float)pixelLows.X;
                    right = (float)pixelHighs.X;
                }

                this.State.Roi = new Drawing.RectangleF(left, top, right - left, bottom - top);
                // The drag's last event, at the release, is handled here after the release has
                // opened the menu; it must not take the selection back to Selecting.
                if (State.Phase != SelectionPhase.SelectionPending)
                    this.OnPhaseChanged(SelectionPhase.Selecting);

                if (IsShowing())
                    _Quad.IsVisible = true;
            });
        }


        public bool IsShowing()
        {
            return State.Phase == SelectionPhase.Selecting || State.Phase == SelectionPhase.SelectionPending;
        }

        /// <summary>
        /// Static, so every instance pulses in the same phase.
        /// </summary>
        private static DateTime _Start = DateTime.UtcNow;
        public override void Synchronize()
        {
            lock (this._SyncLock)
            {
                base.Synchronize();

                if (IsShowing())
                {
                    Vector2d offset = new Vector2d(
                        State.Roi.Left,
                        State.Roi.Top);
                    Vector2d size = new Vector2d(
                        State.Roi.Width,
                        State.Roi.Height);

                    // The sine swings between -1 and 1, so alpha runs from 50 to 100 out of 255 at
                    // State.Settings.BeatFrequency; the cast truncates toward zero.
                    int alpha = (int)(Math.Sin((DateTime.UtcNow - _Start).TotalSeconds * State.Settings.BeatFrequency) * 25 + 75);
                    _Quad.UpdateSize(size);
                    UpdatePlacement(_Quad, Placement.Literal(offset, AlignmentType.Low, AlignmentType.Low));
                    _Quad.UpdateColor(Drawing.Color.FromArgb(alpha, State.Settings.Color));
                }
            }
        }

        public void AddMenuItem(string name, Action<string, ObservatoryLib.Drawing.RectangleF> onClick)
        {
            lock (_Baton)
            {
                // The lambda reads State.Roi when the item is clicked, not when it is added.
                _Menu.AddItem(new RightClickMenu.Item(name,
                    () => onClick(name, State.Roi)));
            }
        }

        private void DisplayMenuItems(ObservatoryLib.Drawing.Point point)
        {
            this.DoAtSync(() => {
                _Menu.Show(new Vector2d(point.X, point.Y));
            });
        }


        /// <summary>
        /// The menu is placed at the Roi's bottom-right corner. A release with phase None does
        /// nothing.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e)
        {
            lock (_Baton)
            {
                Vector2d loc = new Vector2d(State.Roi.Right, State.Roi.Bottom);
                if (State.Phase == SelectionPhase.Selecting)
                {
                    this.OnPhaseChanged(SelectionPhase.SelectionPending);
                    this.DisplayMenuItems(loc.ToPoint());
                }
                else if (State.Phase == SelectionPhase.SelectionPending)
                {
                    CancelSelection();
                }
            }
        }

        /// <summary>
        /// Hides the quad and also zeroes its size, so no stale rectangle remains if it is shown
        /// again before the next update.
        /// </summary>
        public void CancelSelection()
        {
            this.OnPhaseChanged(SelectionPhase.None);
            _Menu.Hide();
            _Quad.IsVisible = false;
            _Quad.UpdateSize(new Vector2d(0, 0));
        }

        #region IBackgroundInputRecipient

        public List<UserActionBase> BackgroundInteractions()
        {
            return new List<UserActionBase>() { DragAction };
        }

        #endregion

        public event Action<SelectionPhase> PhaseChanged;
        /// <summary>
        /// State.Phase is set at once. Handlers are handed to PlatformInjectionFactory.TaskRun
        /// instead of being called inline, and each one receives the captured phase even if
        /// State.Phase has changed again by then.
        /// </summary>
        private void OnPhaseChanged(SelectionPhase phase)
        {
            State.Phase = phase;

            PlatformInjectionFactory.TaskRun(() =>
            {
                if (this.PhaseChanged != null)
                    this.PhaseChanged(phase);
            });
        }
    }
}
