/*
 * Builds the parts of a generic 2D plot and hands them to the plot in a Plot2dSource.
 * ComposeSource creates one lock, a viewing manager over the unit square and a PlotSync2. It then
 * registers the selection window, background interactions, axes, hover text, mouse access and menu
 * with that sync, and adds an Alt plus double-click action that centres the view on the clicked
 * point. The constructor that takes a source wires a camera accessor to the source's view, camera
 * man and display queue.
 */
using System.Linq;

namespace ObservatoryLib
{
    public class Plot2d<TX, TY> : BasicViz2d<TX, TY> where TX : struct, IReal<TX> where TY : struct, IReal<TY>
    {
        public Camera2dAccessor<TX, TY> Camera;
        DynamicAxes2d<TX, TY> _Axes;
        public MouseAccess2d Mouse;

        public Plot2d() : this(ComposeSource())
        {
        }

        public static Plot2dSource<TX, TY> ComposeSource(IInteractionMenu menu = null)
        {
            // This one lock is passed to the colour manager, the view and the sync.
            NamedLock g = new NamedLock("P2");
            BackgroundInteractions bg = new BackgroundInteractions("Main");
            ColorViewManager c = ColorViewManager.Default(g);
            ViewingManager2d view = new ViewingManager2d(g, RectangularArea.UnitSquare(), SignedAxisBasis.XpYp(), Viz.DefaultWidth, Viz.DefaultHeight);
            var selection = SetupSelectionWindow(view, SelectionMode.XY);
            PlotSync2<TX, TY> sync = new PlotSync2<TX, TY>(g, view, c, bg.RegisterAction, Viz.DefaultSize, new CameraMan2<TX, TY>(null));
            sync.AddItem(selection);
            sync.AddItem(bg);
            var axes = new DynamicAxes2d<TX, TY>(view);
            sync.AddItem(axes);
            // The first eight characters of a new GUID give each plot's screenshot saver a
            // distinct name.
            var saver = Viz.SetupScreenShotSaver(sync, bg, "plot2d " + System.Guid.NewGuid().ToString().Substring(0, 8));

            // The lambda reads sync.Camera each time it runs, so hover text uses the camera's
            // current nearest basis.
            var mouseInfo = new MouseInfoProvider2d(view, () =>
            {
                return sync.Camera.NearestBasis;
            });
            MouseHoverText mouseText = new MouseHoverText(mouseInfo);
            sync.AddItem(mouseText);
            MouseAccess2d mouse = new MouseAccess2d();
            sync.AddItem(mouse);

            UserActionBase act = new UserActionMouse(new ActivationPrecondition(false, HoldingState.KeysOnly(new Forms.Keys[] { Forms.Keys.Alt }), null, null), "Click Pick Zoom.",
                (m) => { RequestZoom(m, view, mouseInfo); }, InputEventType.MouseDoubleClick, MenuItemInfo.Hidden(true));
            bg.Actions.Register(act);

            if (menu == null)
            {
                menu = new InteractionMenu();
            }

            sync.AddItem(menu as ISyncable);
            // ToList copies the Viewing-category actions registered up to this point, so actions
            // registered later are not in this menu.
            menu.AddTopLevelMenu(new ViewingMenu(bg.Actions.GetAllActions().Where((i) => { return i.MenuInfo.Category == MenuCategory.Viewing; }).ToList()));
            // The colour range menu sets the limits through the controller, so they hold as the
            // controller's own do.
            var colors = new ColorController(sync, c);
            menu.AddTopLevelMenu(new ColorSettingsMenu(colors));

            return new Plot2dSource<TX, TY>(sync, colors, view, axes, mouse, saver, menu, bg, selection);
        }

        /// <summary>
        /// Converts the event's screen position to plot coordinates through the provider and
        /// centres the view there.
        /// </summary>
        protected static void RequestZoom(MouseEventArgs mouse, IViewer2d view, MouseInfoProvider2d provider)
        {
            Vector2d point = provider.GetMousePos(mouse.X, mouse.Y);
            view.LookAt(point);
        }

        public Plot2d(Plot2dSource<TX, TY> source) : base(source, source.View, source.XAxis, source.YAxis)
        {
            // source.Sync2 must not be null, so the source's sync has to be a PlotSync2 with the
            // same axis types.
            Camera = new Camera2dAccessor<TX, TY>(source.View, source.Sync2.CameraMan2, source.Sync.DisplayQueue);
            _Axes = source.Axes;
            Mouse = source.Mouse;
        }
    }
}
