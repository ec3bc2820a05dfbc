namespace ObservatoryLib
{
    /// <summary>
    /// How a user action shows in the menus: its icon, the menu it belongs to (the Viewing menu
    /// lists the Viewing actions) and whether its text flashes on screen when a key runs it.
    /// Hidden actions have no icon and no menu.
    /// </summary>
    public class MenuItemInfo
    {
        public MenuIcon Icon { get; }
        public MenuCategory Category { get; }
        /// <summary>
        /// When a key runs the action, the plot shows the action's text in a fading label.
        /// </summary>
        public bool ShowStringWhenActivated { get; }

        private MenuItemInfo(MenuIcon icon, MenuCategory category, bool showStringWhenActivated)
        {
            Icon = icon;
            Category = category;
            ShowStringWhenActivated = showStringWhenActivated;
        }

        private static MenuItemInfo Viewing(MenuIcon icon) => new MenuItemInfo(icon, MenuCategory.Viewing, true);

        public static MenuItemInfo Hidden(bool showStringWhenActivated) => new MenuItemInfo(MenuIcon.None, MenuCategory.None, showStringWhenActivated);

        public static MenuItemInfo ResetView() => Viewing(MenuIcon.ResetView);
        public static MenuItemInfo Pan() => Viewing(MenuIcon.Pan);
        public static MenuItemInfo PanFine() => Viewing(MenuIcon.PanFine);
        public static MenuItemInfo ZoomIn() => Viewing(MenuIcon.ZoomIn);
        public static MenuItemInfo ZoomOut() => Viewing(MenuIcon.ZoomOut);
        public static MenuItemInfo ZoomBig() => Viewing(MenuIcon.ZoomBig);
        public static MenuItemInfo ZoomFine() => Viewing(MenuIcon.ZoomFine);
        public static MenuItemInfo Rotate() => Viewing(MenuIcon.Rotate);
        public static MenuItemInfo RotateFine() => Viewing(MenuIcon.RotateFine);
        public static MenuItemInfo RotateCameraLeft() => Viewing(MenuIcon.RotateLeft);
        public static MenuItemInfo RotateCameraRight() => Viewing(MenuIcon.RotateRight);
        public static MenuItemInfo FlipUpDown() => Viewing(MenuIcon.FlipUpDown);
        public static MenuItemInfo FlipLeftRight() => Viewing(MenuIcon.FlipLeftRight);
        public static MenuItemInfo AxesEqual() => Viewing(MenuIcon.AxesEqual);
        public static MenuItemInfo Perspective3d() => Viewing(MenuIcon.Perspective3d);
        public static MenuItemInfo Orthographic3d() => Viewing(MenuIcon.Ortho3d);
        public static MenuItemInfo AxisAlignXY() => Viewing(MenuIcon.AxisAlignXY);
        public static MenuItemInfo AxisAlignXZ() => Viewing(MenuIcon.AxisAlignXZ);
        public static MenuItemInfo AxisAlignYZ() => Viewing(MenuIcon.AxisAlignYZ);
        public static MenuItemInfo AxisAlign3d() => Viewing(MenuIcon.AxisAlign3d);
        public static MenuItemInfo Selection() => new MenuItemInfo(MenuIcon.Selection, MenuCategory.Inspection, true);
        public static MenuItemInfo HistResolution() => new MenuItemInfo(MenuIcon.HistResolution, MenuCategory.Histograms, true);
        public static MenuItemInfo SaveScreenShot() => new MenuItemInfo(MenuIcon.SaveScreenShot, MenuCategory.None, true);

        /// <summary>
        /// A button showing the icon at size (the menus' icon size when null); a text button with
        /// the icon's name when there is no image for it.
        /// </summary>
        public static ScreenButton GetIconButton(ObsResourceType icon, Vector2d? size = null)
        {
            var image = ObsResources.LoadImage(icon);
            if (image == null)
                return new ScreenButton(icon.ToString(), 16);
            return new ScreenButton(image, size ?? InteractionMenu.IconSize);
        }

        /// <summary>
        /// The image of a menu icon, or null for None and for icons that have no art.
        /// </summary>
        public static Drawing.Bitmap GetIconImage(MenuIcon icon)
        {
            var resource = ResourceOf(icon);
            return resource.HasValue ? ObsResources.LoadImage(resource.Value) : null;
        }

        private static ObsResourceType? ResourceOf(MenuIcon icon)
        {
            switch (icon)
            {
                case MenuIcon.ResetView: return ObsResourceType.ResetView;
                case MenuIcon.Pan: return ObsResourceType.Pan;
                case MenuIcon.PanFine: return ObsResourceType.PanFine;
                case MenuIcon.ZoomIn: return ObsResourceType.ZoomIn;
                case MenuIcon.ZoomOut: return ObsResourceType.ZoomOut;
                case MenuIcon.ZoomBig: return ObsResourceType.ZoomBig;
                case MenuIcon.ZoomFine: return ObsResourceType.ZoomFine;
                case MenuIcon.Rotate: return ObsResourceType.Rotate;
                case MenuIcon.RotateFine: return ObsResourceType.RotateFine;
                case MenuIcon.RotateLeft: return ObsResourceType.RotateLeft;
                case MenuIcon.RotateRight: return ObsResourceType.RotateRight;
                case MenuIcon.FlipUpDown: return ObsResourceType.FlipUpDown;
                case MenuIcon.FlipLeftRight: return ObsResourceType.FlipLeftRight;
                case MenuIcon.AxesEqual: return ObsResourceType.AxesEqual;
                case MenuIcon.Selection: return ObsResourceType.Selection;
                case MenuIcon.Measurement: return ObsResourceType.Measurement;
                case MenuIcon.HistResolution: return ObsResourceType.Histograms;
                case MenuIcon.Perspective3d: return ObsResourceType.Perspective3D;
                case MenuIcon.Ortho3d: return ObsResourceType.Ortho3D;
                case MenuIcon.AxisAlignXY: return ObsResourceType.AxisAlignXY;
                case MenuIcon.AxisAlignXZ: return ObsResourceType.AxisAlignXZ;
                case MenuIcon.AxisAlignYZ: return ObsResourceType.AxisAlignYZ;
                case MenuIcon.AxisAlign3d: return ObsResourceType.AxisAlign3D;
                case MenuIcon.SaveScreenShot: return ObsResourceType.save;
                case MenuIcon.MouseMove: return ObsResourceType.MouseMove;
                // None, and RotateExplorer, PanDepth and their fine forms, which have no art.
                default: return null;
            }
        }
    }
}
