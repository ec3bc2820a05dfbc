/*
 * Bundles the parts that Plot2d's ComposeSource builds, adding the 2D view, axes and mouse access
 * to the parts kept by BasicVizSource.
 */
namespace ObservatoryLib
{
    public class Plot2dSource<TX, TY> : BasicVizSource where TX : struct, IReal<TX> where TY : struct, IReal<TY>
    {
        public ViewingManager2d View { get; private set; }
        public DynamicAxes2d<TX, TY> Axes { get; private set; }
        /// <summary>
        /// Both axis settings are read through Axes on each access rather than stored.
        /// </summary>
        public SinglePhysicalAxisSettings XAxis { get { return Axes.X.Settings; } }
        public SinglePhysicalAxisSettings YAxis { get { return Axes.Y.Settings; } }
        /// <summary>
        /// Null when Sync is not a PlotSync2 with the same axis types.
        /// </summary>
        public PlotSync2<TX, TY> Sync2 { get { return Sync as PlotSync2<TX, TY>; } }
        public MouseAccess2d Mouse { get; private set; }

        public Plot2dSource(IPlotSyncBase sync, ColorController colorRange, ViewingManager2d view, DynamicAxes2d<TX, TY> axes, MouseAccess2d mouseAccess, IScreenShotSaver saver, IInteractionMenu menu, BackgroundInteractions background, SelectionManager selection) : base(sync, colorRange, saver, menu, background, selection)
        {
            View = view;
            Axes = axes;
            Mouse = mouseAccess;
        }
    }
}
