namespace ObservatoryLib
{
    /// <summary>
    /// One entry of the menu navigation: the icon and hover text an ExpanderButton was built with,
    /// and the button itself.
    /// </summary>
    public class NavItem
    {
        public ObsResourceType Icon { get; }
        public string HoverText { get; }
        public ExpanderButton Owner { get; }

        public NavItem(ObsResourceType icon, string hoverText, ExpanderButton owner)
        {
            Icon = icon;
            HoverText = hoverText;
            Owner = owner;
        }
    }
}
