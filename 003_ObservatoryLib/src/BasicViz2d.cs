/*
 * Supplies the shared setup for 2D plots. BasicViz has static helpers: one builds a color manager
 * over the color range 0 to 1, and one builds a selection window whose "Zoom" item zooms the view
 * to the selected rectangle. BasicVizSource carries the interaction menu, background interactions
 * and selection manager alongside the sync, color controller and screenshot saver that VizSource
 * takes. BasicViz2d builds its axis, image and text accessors from the source's sync, then adds
 * its own Drawing to the plot on layer 2.
 */
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    public abstract class BasicViz : Viz {
        public BasicViz(IVizSource source) : base(source) {
        }

        /// <summary>
        /// Assigns the out parameter a manager bounded from RealColor(0) to RealColor(1) that uses
        /// the given map and the caller's baton lock.
        /// </summary>
        protected static void SetupColors(NamedLock baton, BackgroundInteractions background, ColorMap colorMap, out ColorViewManager colorViewer) {
            var c = new RealColor(0);
            var maxColor = new RealColor(1);
            colorViewer = new ColorViewManager(baton, new Bounds<IColor>(c, maxColor), colorMap);
        }
        protected static SelectionManager SetupSelectionWindow(IViewer view, SelectionMode mode = SelectionMode.XY) {
            var selection = new SelectionManager();
            // The handler receives the chosen item's name and the selected rectangle, and it zooms
            // only when the name is "Zoom".
            selection.AddMenuItem("Zoom", (string s, RectangleF r) => {
                if (s == "Zoom") {
                    view.ZoomToSelection(r);
                }
            });
            // Choosing "Cancel" runs no action on the view.
            selection.AddMenuItem("Cancel", (string s, RectangleF r) => {
                //pass
            });
            // The mode defaults to XY; Hist passes SelectionMode.Y so selections there span Y.
            selection.State.Mode = mode;
            return selection;
        }
    }
    public class BasicVizSource : VizSource {
        public IInteractionMenu Menu { get; set; }
        public BackgroundInteractions Background { get; private set;}
        public SelectionManager Selection { get; private set; }
        public BasicVizSource(
            IPlotSyncBase sync, 
            ColorController colorRange,
            IScreenShotSaver saver, 
            IInteractionMenu menu, 
            BackgroundInteractions background,
            SelectionManager selection) : base(sync, colorRange, saver) 
            {
            Menu = menu;
            Background = background;
            Selection = selection;
        }
    }
    public class BasicViz2d<TX,TY> : BasicViz where TX : struct, IReal<TX>
    where TY : struct, IReal<TY>
    {
        public Axis2dAccessor<TX,TY> Axes;
        public TextAccessor2d<TX,TY> Text;
        public ImageAccessor2d<TX,TY> Images { get; private set; }
        public Drawing2<TX, TY> Drawing = new Drawing2<TX, TY>(8, 2);

        public BasicViz2d(IVizSource source, IViewer2d view, SinglePhysicalAxisSettings xAxis, SinglePhysicalAxisSettings yAxis) : base(source) {
            var sync = source.Sync;
            Axes = new Axis2dAccessor<TX, TY>(source.Sync.DisplayQueue, view, xAxis, yAxis);
            Images = new ImageAccessor2d<TX, TY>(source.Sync);
            Text = new TextAccessor2d<TX, TY>(source.Sync);

            // The layer is set before Add so that Drawing is on layer 2 when it joins the plot.
            Drawing.SetLayer(2);
            Add(this.Drawing);
        }
    }
    
}
