using System;
using System.Collections.Generic;

namespace ObservatoryLib
{
    /// <summary>
    /// An object that has a header, and when clicked may expand some subitems.
    /// </summary>
    public class ExpanderButton
    {
        /// <summary>
        /// header item
        /// </summary>
        public ScreenCanvas Header { get; protected set; }
        /// <summary>
        /// Text to show but not lock to.
        /// </summary>
        public string HoverText { get; private set; }
        /// <summary>
        /// True if this should get a screen item.
        /// </summary>
        public bool IsLeaf { get; private set; }
        /// <summary>
        /// Buttons built without an icon get a fresh placeholder NavItem on each call.
        /// </summary>
        public NavItem GetNavItem()
        {
            if (_Item != null)
                return _Item;
            //This means that the ctor was used that doesn't give a nav item.
            return new NavItem(ObsResourceType.Unknown, "Unknown", this);
        }
        private NavItem _Item = null;
        public ExpanderButton(ObsResourceType icon, string hoverText, bool isLeaf):this(MenuItemInfo.GetIconButton(icon), hoverText, isLeaf)
        {
            _Item = new NavItem(icon, hoverText, this);
        }

        private ExpanderButton(ScreenCanvas header, string hoverText, bool isLeaf)
        {
            Header = header;
            HoverText = hoverText;
            IsLeaf = isLeaf;
            // Re-raises header hover as events carrying this button, so listeners know which item
            // is involved.
            Header.Actions.MouseEnterAny += (args) => MouseOver?.Invoke(this);
            Header.Actions.MouseLeaveAny += (args) => MouseLeave?.Invoke(this);
        }
        public event Action<ExpanderButton> MouseOver;
        public event Action<ExpanderButton> MouseLeave;

        /// <summary>
        /// Add an item at the next level.
        /// </summary>
        public void AddItem(ExpanderButton item)
        {
            _SubItems.Add(item);
        }
        /// <summary>
        /// Children for this expander item.
        /// </summary>
        public virtual List<ExpanderButton> SubItems() => _SubItems;
        private List<ExpanderButton> _SubItems = new List<ExpanderButton>();

        /// <summary>
        /// Only leaf items are expected to return a body; InteractionMenu adds it as a child
        /// without checking for null.
        /// </summary>
        public virtual ScreenBase MakeControlBody() => null;
    }

}
