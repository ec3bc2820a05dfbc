using System.Linq;
using ObservatoryLib.Forms;

namespace ObservatoryLib
{
    /// <summary>
    /// What must be held for a user action to run, or (from InteractionManager.CurrentActivationState)
    /// what is held now and where the mouse is. An action's precondition is activated by the
    /// current one when the mouse buttons match and the keys match; KeyGuarantee can override the
    /// keys: Yes (a menu has locked this action on) skips the key check, No (another action holds
    /// the lock) blocks the action, Neither (the default) leaves the key check as it is.
    /// </summary>
    public class ActivationPrecondition
    {
        private readonly bool _ExactKeys;
        private readonly HoldingState _Holding;

        public KeyStateGuarantee KeyGuarantee = KeyStateGuarantee.Neither;

        /// <summary>
        /// Pixel position of the mouse for a current state; null for a key event and for the
        /// preconditions of actions.
        /// </summary>
        public int? MouseX { get; }
        public int? MouseY { get; }

        /// <summary>
        /// guaranteeKeys true: the keys held must be exactly those of holding, so an extra key
        /// blocks the action (plain drag pans, Ctrl+drag pans finely, and only one of them runs).
        /// False: the keys of holding must be held, and others may be too.
        /// </summary>
        public ActivationPrecondition(bool guaranteeKeys, HoldingState holding, int? mouseX = null, int? mouseY = null)
        {
            _ExactKeys = guaranteeKeys;
            _Holding = holding;
            MouseX = mouseX;
            MouseY = mouseY;
        }

        /// <summary>
        /// True when the state in current (what is held now) satisfies this precondition.
        /// </summary>
        public bool IsActivated(ActivationPrecondition current)
        {
            if (KeyGuarantee == KeyStateGuarantee.No) return false;
            if (!_Holding.MouseMatches(current._Holding)) return false;
            if (KeyGuarantee == KeyStateGuarantee.Yes) return true;
            return _Holding.KeysMatch(current._Holding, _ExactKeys);
        }

        /// <summary>
        /// The name of a key as the menus show it: "Ctrl", "Shift", "Alt" for the modifiers
        /// (either side), "3" for the digit key D3, otherwise the key's own name ("F", "Escape").
        /// </summary>
        public static string KeyString(Keys key)
        {
            key = HoldingState.Normalize(key);
            if (key == Keys.Control) return "Ctrl";
            if (key >= Keys.D0 && key <= Keys.D9) return ((int)key - (int)Keys.D0).ToString();
            return key.ToString();
        }

        /// <summary>
        /// The keys to hold, joined by "+", modifiers first: "Ctrl+S", "Shift+T", "3+D". Empty
        /// when no key is needed or any keys do; UserActionBase.ActivationString adds the trigger.
        /// </summary>
        public override string ToString()
        {
            if (_Holding.AnyKeys) return "";
            return string.Join("+", _Holding.DisplayOrder().Select(KeyString));
        }
    }
}
