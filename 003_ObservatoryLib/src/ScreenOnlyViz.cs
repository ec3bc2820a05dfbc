/*
 * Creates a visualisation that draws only screen items, with no axes, camera or menus. Compose
 * builds a sync over a unit-square view, adds background interactions, and wraps them with a
 * colour controller and a screenshot saver in a VizSource. The constructor can also place one
 * screen item on the stage at 0, 0 with low alignment on both axes.
 */
namespace ObservatoryLib
{
    public class ScreenOnlyViz : Viz
    {
        public static IVizSource Compose(RendererFactory factory = null)
        {
            NamedLock g = new NamedLock(null);
            if (factory == null)
            {
                factory = new RendererFactory();
            }

            ColorViewManager c = ColorViewManager.Default(g);
            BackgroundInteractions background = new BackgroundInteractions("Main");
            ViewingManager2d view = new ViewingManager2d(g, RectangularArea.UnitSquare(), SignedAxisBasis.XpYp(), Viz.DefaultWidth, Viz.DefaultHeight);

            var sync = new PlotSyncBase(g, view, c, background.RegisterAction, Viz.DefaultSize);
            sync.AddItem(background);
            // The first eight characters of a new GUID give each visualisation's screenshot saver
            // a distinct name.
            var saver = Viz.SetupScreenShotSaver(sync, background, "viz " + System.Guid.NewGuid().ToString().Substring(0, 8));

            return new VizSource(sync, new ColorController(sync, c), saver);
        }

        public ScreenOnlyViz(ScreenBase item = null, RendererFactory factory = null) : this(Compose(factory))
        {
            if (item != null)
            {
                Stage.PlaceChildLiteral(item, new Vector2d(0, 0), AlignmentType.Low, AlignmentType.Low);
            }
        }

        public ScreenOnlyViz(IVizSource source) : base(source)
        {
        }
    }
}
