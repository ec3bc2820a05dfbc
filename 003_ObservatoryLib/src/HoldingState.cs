using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// Which keys and mouse buttons are held: either the state an action asks for, or the state
    /// the user is in now (Inputs.CurrentHoldingState). The modifier keys are kept under one
    /// name each whatever side or spelling they came with (LControlKey, ControlKey and Control are
    /// all Control; likewise Shift and Alt), so holdingKeys.Contains(Keys.Control) is true while
    /// either Ctrl key is down.
    /// </summary>
    public class HoldingState
    {
        public bool leftMouseButton;
        public HashSet<Keys> holdingKeys;

        private bool _RightMouseButton;
        /// <summary>
        /// Any key combination matches (HoldingState.Any).
        /// </summary>
        private bool _AnyKeys;
        /// <summary>
        /// False when the mouse buttons are ignored (KeysMatterMouseDoesnt, Any).
        /// </summary>
        private bool _MouseMatters = true;
        /// <summary>
        /// The keys in the order given, for the "Ctrl+S" text.
        /// </summary>
        private List<Keys> _Order;

        /// <summary>
        /// The buttons and keys must be held as given; anyKeys makes every key combination match.
        /// </summary>
        public HoldingState(bool leftMouseButton, bool rightMouseButton, List<Keys> holdingKeys, bool anyKeys)
        {
            this.leftMouseButton = leftMouseButton;
            _RightMouseButton = rightMouseButton;
            _AnyKeys = anyKeys;
            _Order = holdingKeys.Select(Normalize).Distinct().ToList();
            this.holdingKeys = new HashSet<Keys>(_Order);
        }

        /// <summary>
        /// These keys and no mouse button.
        /// </summary>
        public static HoldingState KeysOnly(params Keys[] keys) => new HoldingState(false, false, keys.ToList(), false);

        /// <summary>
        /// The left mouse button and these keys.
        /// </summary>
        public static HoldingState LeftClickAndKeys(params Keys[] keys) => new HoldingState(true, false, keys.ToList(), false);

        /// <summary>
        /// These keys, whatever the mouse buttons do.
        /// </summary>
        public static HoldingState KeysMatterMouseDoesnt(params Keys[] keys) =>
            new HoldingState(false, false, keys.ToList(), false) { _MouseMatters = false };

        /// <summary>
        /// Nothing held: no key and no mouse button.
        /// </summary>
        public static HoldingState Empty() => KeysOnly();

        /// <summary>
        /// Whatever is held.
        /// </summary>
        public static HoldingState Any() => new HoldingState(false, false, new List<Keys>(), true) { _MouseMatters = false };

        internal bool AnyKeys => _AnyKeys;

        internal bool RightMouseButton => _RightMouseButton;

        /// <summary>
        /// The keys for display: Ctrl, Shift and Alt first, then the others in the order given.
        /// </summary>
        internal IEnumerable<Keys> DisplayOrder()
        {
            var modifiers = new[] { Keys.Control, Keys.Shift, Keys.Alt };
            return modifiers.Where(_Order.Contains).Concat(_Order.Where(k => !modifiers.Contains(k)));
        }

        /// <summary>
        /// True when the buttons held in current are the ones asked for here, or when the mouse
        /// does not matter here.
        /// </summary>
        internal bool MouseMatches(HoldingState current)
        {
            if (!_MouseMatters) return true;
            return current.leftMouseButton == leftMouseButton && current._RightMouseButton == _RightMouseButton;
        }

        /// <summary>
        /// True when the keys held in current satisfy the ones asked for here: exactly these keys
        /// when exact, otherwise at least these keys.
        /// </summary>
        internal bool KeysMatch(HoldingState current, bool exact)
        {
            if (_AnyKeys) return true;
            if (exact) return current.holdingKeys.SetEquals(holdingKeys);
            return holdingKeys.IsSubsetOf(current.holdingKeys);
        }

        /// <summary>
        /// The one name a key is kept under: either Ctrl key is Control, either Shift key is Shift
        /// and either Alt (Menu) key is Alt; other keys are themselves.
        /// </summary>
        internal static Keys Normalize(Keys key)
        {
            switch (key)
            {
                case Keys.ControlKey:
                case Keys.LControlKey:
                case Keys.RControlKey:
                    return Keys.Control;
                case Keys.ShiftKey:
                case Keys.LShiftKey:
                case Keys.RShiftKey:
                    return Keys.Shift;
                case Keys.Menu:
                case Keys.LMenu:
                case Keys.RMenu:
                    return Keys.Alt;
                default:
                    return key;
            }
        }
    }
}
