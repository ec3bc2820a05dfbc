using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// The mouse and keyboard hub of one syncable (SyncableBase.Actions). SyncableInputIdentifier
    /// feeds it: for each mouse event the item under the pointer gets OnMouse*Received, then every
    /// interactive gets OnMouse*Occurred with the same arguments, which name the direct item and
    /// its ancestors (indirect).
    /// <para>Mouse events are raised as *Received when they are over this item, directly or
    /// through a descendant, and as *Occurred when they are not; a handler on both sees every
    /// event once. Key events have no position: *Occurred is raised everywhere, *Received only
    /// where the focus is (the item the last mouse down was over).</para>
    /// <para>From the same events it keeps MouseTargetState (raising the Enter/Leave events and
    /// MouseStateUpdated), turns a left press over this item into a captured Drag (a resetting
    /// first event at the press, one event per move, a last one at the release), raises Click and
    /// RightClick for a press and release both over this item, and runs the registered user
    /// actions whose trigger and activation match. The plot's background does the same with the
    /// wheel, double-click and left press over data items that do not take them (IsUnder).</para>
    /// </summary>
    public class InteractionManager
    {
        /// <summary>
        /// Debugging aid: the pick-name maps log whenever this name is given to or taken from an
        /// item. It matches nothing until a name under investigation is put here.
        /// </summary>
        public static readonly Name SPECIAL_NAME = Name.NewName();

        private readonly IInteractive _Owner;
        private readonly object _ActionsBaton = new object();
        private readonly List<UserActionBase> _Actions = new List<UserActionBase>();

        /// <summary>
        /// The arguments last raised through an On*Received call, so the Occurred call that follows
        /// with the same arguments does not raise them again.
        /// </summary>
        private MouseEventActivatedArgs _Received;
        private MouseEventActivatedArgs _LastMouse;
        private bool _LeftDownOver;
        private bool _RightDownOver;
        private Vector2d _DragStart;
        /// <summary>
        /// The drag actions chosen when the drag began; they run for the whole drag even if keys
        /// change on the way, because they took their start state from its first event.
        /// </summary>
        private List<UserActionMouseDrag> _DragActions = new List<UserActionMouseDrag>();
        /// <summary>
        /// The key of the last key down: the key a following key press comes from.
        /// </summary>
        private Keys? _LastKeyDown;

        public InteractionManager(IInteractive owner)
        {
            _Owner = owner;
        }

        /// <summary>
        /// The names this item draws with in the click-pick pass; a pick of one of them makes this
        /// item the direct target.
        /// </summary>
        public PickNameSequence PickNames { get; } = new PickNameSequence();

        public MouseTargetState MouseTargetState { get; } = new MouseTargetState();

        /// <summary>
        /// True from a mouse down over this item until a mouse down elsewhere.
        /// </summary>
        public bool HasFocus { get; private set; }

        /// <summary>
        /// True from a left press over this item (or, for the background, under it: IsUnder) until
        /// the next left release, wherever it is.
        /// </summary>
        public bool HasMouseCapture { get; private set; }

        public event Action<MouseEventActivatedArgs> MouseDownOccurred, MouseUpOccurred, MouseUpRightOccurred, MouseMoveOccurred, MouseWheelOccurred, MouseDoubleClickOccurred;
        public event Action<MouseEventActivatedArgs> MouseDownReceived, MouseUpReceived, MouseMoveReceived, MouseWheelReceived, MouseDoubleClickReceived;
        public event Action<MouseEventActivatedArgs> MouseEnterAny, MouseLeaveAny, MouseEnterDirect;
        public event Action<MouseEventActivatedArgs> Click, RightClick;
        public event Action<MouseDragEventArgs> Drag;
        /// <summary>
        /// Raised when MouseTargetState or HasMouseCapture changes.
        /// </summary>
        public event Action MouseStateUpdated;
        public event Action<KeyEventArgs> KeyDownOccurred, KeyUpOccurred, KeyDownReceived, KeyUpReceived;
        public event Action<KeyPressEventArgs> KeyPressOccurred, KeyPressReceived;

        public void Register(UserActionBase action)
        {
            lock (_ActionsBaton)
            {
                _Actions.Add(action);
            }
        }

        /// <summary>
        /// A copy of the registered actions, in the order registered.
        /// </summary>
        public IEnumerable<UserActionBase> GetAllActions()
        {
            lock (_ActionsBaton)
            {
                return _Actions.ToList();
            }
        }

        /// <summary>
        /// What is held now (Inputs) with the mouse at the given pixel.
        /// </summary>
        public ActivationPrecondition CurrentActivationState(int mouseX, int mouseY)
        {
            return new ActivationPrecondition(false, Inputs.CurrentHoldingState(), mouseX, mouseY);
        }

        #region Mouse events

        public void OnMouseDownReceived(MouseEventActivatedArgs m) => Receive(m, MouseDownReceived);
        public void OnMouseUpReceived(MouseEventActivatedArgs m) => Receive(m, MouseUpReceived);
        public void OnMouseMoveReceived(MouseEventActivatedArgs m) => Receive(m, MouseMoveReceived);
        public void OnMouseWheelReceived(MouseEventActivatedArgs m) => Receive(m, MouseWheelReceived);
        public void OnMouseDoubleClickReceived(MouseEventActivatedArgs m) => Receive(m, MouseDoubleClickReceived);

        /// <summary>
        /// Null arguments stand for a mouse down elsewhere: the item loses the focus.
        /// </summary>
        public void OnMouseDownOccurred(MouseEventActivatedArgs m)
        {
            bool over = IsOver(m);
            bool changed = UpdateTarget(m);
            HasFocus = over;
            Raise(m, over, MouseDownReceived, MouseDownOccurred);

            if (m != null && m.Button == MouseButtons.Left)
            {
                _LeftDownOver = over;
                if (over || IsUnder(m, i => i.Drag != null))
                {
                    changed |= !HasMouseCapture;
                    HasMouseCapture = true;
                    _DragStart = new Vector2d(m.X, m.Y);
                    var current = MouseActivation(InputEventType.Drag, m);
                    _DragActions = GetAllActions().OfType<UserActionMouseDrag>()
                        .Where(a => a.WillActivate(InputEventType.Drag, current)).ToList();
                    RaiseDrag(m, true);
                }
            }
            if (m != null && m.Button == MouseButtons.Right)
            {
                _RightDownOver = over;
            }
            if (changed) MouseStateUpdated?.Invoke();
        }

        public void OnMouseUpOccurred(MouseEventActivatedArgs m) => MouseUp(m, false);

        public void OnMouseUpRightOccurred(MouseEventActivatedArgs m) => MouseUp(m, true);

        public void OnMouseMoveOccurred(MouseEventActivatedArgs m)
        {
            bool over = IsOver(m);
            bool changed = UpdateTarget(m);
            Raise(m, over, MouseMoveReceived, MouseMoveOccurred);
            if (HasMouseCapture && m != null) RaiseDrag(m, false);
            if (over) RunMouseActions(InputEventType.MouseMove, m);
            if (changed) MouseStateUpdated?.Invoke();
        }

        public void OnMouseWheelOccurred(MouseEventActivatedArgs m)
        {
            bool over = IsOver(m);
            bool changed = UpdateTarget(m);
            Raise(m, over, MouseWheelReceived, MouseWheelOccurred);
            if (over || IsUnder(m, i => i.MouseWheelReceived != null)) RunMouseActions(InputEventType.Wheel, m);
            if (changed) MouseStateUpdated?.Invoke();
        }

        public void OnMouseDoubleClickOccurred(MouseEventActivatedArgs m)
        {
            bool over = IsOver(m);
            bool changed = UpdateTarget(m);
            Raise(m, over, MouseDoubleClickReceived, MouseDoubleClickOccurred);
            if (over || IsUnder(m, i => i.MouseDoubleClickReceived != null)) RunMouseActions(InputEventType.MouseDoubleClick, m);
            if (changed) MouseStateUpdated?.Invoke();
        }

        /// <summary>
        /// The pointer left the window: it is over nothing of this item any more.
        /// </summary>
        public void OnMouseLeaveOccurred()
        {
            if (MouseTargetState.MouseState == MouseTarget.None) return;
            MouseTargetState.MouseState = MouseTarget.None;
            // The last position seen stands for where the pointer left; it is over nothing.
            var left = new MouseEventArgs(MouseButtons.None, 0, _LastMouse.X, _LastMouse.Y, 0);
            MouseLeaveAny?.Invoke(new MouseEventActivatedArgs(new MouseEventIdArgs(left, PickId.MissName), null, null));
            MouseStateUpdated?.Invoke();
        }

        /// <summary>
        /// Every release raises the up event (Received or Occurred); a right release also raises
        /// MouseUpRightOccurred when it is not over this item.
        /// </summary>
        private void MouseUp(MouseEventActivatedArgs m, bool right)
        {
            bool over = IsOver(m);
            bool changed = UpdateTarget(m);
            // A drag's last event comes before the release, which ends it.
            if (!right && HasMouseCapture && m != null) RaiseDrag(m, false);
            Raise(m, over, MouseUpReceived, MouseUpOccurred);
            if (right)
            {
                if (!over) MouseUpRightOccurred?.Invoke(m);
                if (_RightDownOver && over)
                {
                    RightClick?.Invoke(m);
                    RunMouseActions(InputEventType.MouseRightClick, m);
                }
                _RightDownOver = false;
            }
            else
            {
                if (HasMouseCapture)
                {
                    HasMouseCapture = false;
                    _DragActions = new List<UserActionMouseDrag>();
                    changed = true;
                }
                if (_LeftDownOver && over)
                {
                    Click?.Invoke(m);
                    RunMouseActions(InputEventType.MouseClick, m);
                }
                _LeftDownOver = false;
            }
            if (changed) MouseStateUpdated?.Invoke();
        }

        private void Receive(MouseEventActivatedArgs m, Action<MouseEventActivatedArgs> received)
        {
            _Received = m;
            received?.Invoke(m);
        }

        private bool IsOver(MouseEventActivatedArgs m)
        {
            return m != null && (ReferenceEquals(m, _Received) || m.IsOverAny(this));
        }

        /// <summary>
        /// True for the plot's background (the item the misses are picked as) when m is over the
        /// plot's data, named items none of which takes the input (takes says whether one does):
        /// the wheel, double-click and drag act on the plot there as over empty space. Screen
        /// widgets (buttons, menus, legends) leave the plot as it is.
        /// </summary>
        private bool IsUnder(MouseEventActivatedArgs m, Func<InteractionManager, bool> takes)
        {
            return m?.Direct != null && PickNames.Contains(PickId.MissName) && !(m.Direct._Owner is ScreenBase)
                && !takes(m.Direct) && (m.Indirect == null || !m.Indirect.Any(takes));
        }

        private void Raise(MouseEventActivatedArgs m, bool over, Action<MouseEventActivatedArgs> received, Action<MouseEventActivatedArgs> occurred)
        {
            if (!over) occurred?.Invoke(m);
            else if (!ReferenceEquals(m, _Received)) received?.Invoke(m);
            _Received = null;
        }

        /// <summary>
        /// Sets the target state from m and raises the enter and leave events; true when it
        /// changed.
        /// </summary>
        private bool UpdateTarget(MouseEventActivatedArgs m)
        {
            if (m == null) return false;
            _LastMouse = m;
            MouseTarget target = m.IsOverDirect(this) ? MouseTarget.Direct
                : m.IsOverAny(this) ? MouseTarget.Child : MouseTarget.None;
            MouseTarget old = MouseTargetState.MouseState;
            if (target == old) return false;

            MouseTargetState.MouseState = target;
            if (old == MouseTarget.None) MouseEnterAny?.Invoke(m);
            if (target == MouseTarget.Direct) MouseEnterDirect?.Invoke(m);
            if (target == MouseTarget.None) MouseLeaveAny?.Invoke(m);
            return true;
        }

        private void RaiseDrag(MouseEventActivatedArgs m, bool isResetting)
        {
            var drag = new MouseDragEventArgs(m, _DragStart, isResetting);
            Drag?.Invoke(drag);
            foreach (var action in _DragActions)
            {
                action.Activate(drag);
            }
        }

        /// <summary>
        /// Runs the actions this event triggers. A plain UserAction cannot learn the wheel's
        /// direction, so the wheel runs only UserActionMouse; UserActions with the Wheel trigger
        /// stand in the menus for the wheel (ViewingManager2d's "Zoom in" and "Zoom out").
        /// </summary>
        private void RunMouseActions(InputEventType trigger, MouseEventActivatedArgs m)
        {
            var current = MouseActivation(trigger, m);
            foreach (var action in GetAllActions())
            {
                if (!action.WillActivate(trigger, current)) continue;
                if (action is UserActionMouse mouse) mouse.Activate(m);
                else if (action is UserAction plain && trigger != InputEventType.Wheel) plain.Activate();
            }
        }

        /// <summary>
        /// The keys held now with the mouse at m. A drag holds the left button; for a click the
        /// button is the trigger itself, so no button counts as held (a double click with Alt is
        /// "Alt" whatever order the press and release arrive in). Otherwise the buttons held now.
        /// </summary>
        private static ActivationPrecondition MouseActivation(InputEventType trigger, MouseEventArgs m)
        {
            var held = Inputs.CurrentHoldingState();
            if (trigger == InputEventType.Drag)
            {
                held = new HoldingState(true, false, held.holdingKeys.ToList(), false);
            }
            else if (trigger == InputEventType.MouseClick || trigger == InputEventType.MouseRightClick
                || trigger == InputEventType.MouseDoubleClick)
            {
                held = new HoldingState(false, false, held.holdingKeys.ToList(), false);
            }
            return new ActivationPrecondition(false, held, m.X, m.Y);
        }

        #endregion

        #region Key events

        public void OnKeyDown(KeyEventArgs k)
        {
            _LastKeyDown = k.KeyCode;
            if (HasFocus) KeyDownReceived?.Invoke(k);
            KeyDownOccurred?.Invoke(k);
            RunKeyActions(InputEventType.KeyDown, k.KeyCode, a => (a as UserActionKey)?.Activate(k));
        }

        public void OnKeyUp(KeyEventArgs k)
        {
            if (_LastKeyDown == k.KeyCode) _LastKeyDown = null;
            if (HasFocus) KeyUpReceived?.Invoke(k);
            KeyUpOccurred?.Invoke(k);
            RunKeyActions(InputEventType.KeyUp, k.KeyCode, a => (a as UserActionKey)?.Activate(k));
        }

        public void OnKeyPress(KeyPressEventArgs k)
        {
            if (HasFocus) KeyPressReceived?.Invoke(k);
            KeyPressOccurred?.Invoke(k);
            RunKeyActions(InputEventType.KeyPress, _LastKeyDown, a => (a as UserActionKeyPress)?.Activate(k));
        }

        /// <summary>
        /// Key actions are judged by the keys held when the event came plus the event's own key:
        /// the key is counted as held even for its own release.
        /// </summary>
        private void RunKeyActions(InputEventType trigger, Keys? key, Action<UserActionBase> activateWithArgs)
        {
            var held = Inputs.CurrentHoldingState();
            var keys = held.holdingKeys.ToList();
            if (key.HasValue) keys.Add(key.Value);
            var current = new ActivationPrecondition(false, new HoldingState(held.leftMouseButton, held.RightMouseButton, keys, false));
            foreach (var action in GetAllActions())
            {
                if (!action.WillActivate(trigger, current)) continue;
                if (action is UserAction plain) plain.Activate();
                else activateWithArgs(action);
            }
        }

        #endregion

        public override string ToString()
        {
            return "Actions of " + _Owner;
        }
    }
}
