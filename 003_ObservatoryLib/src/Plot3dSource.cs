/*
 * Holds what Plot3d needs from ComposeSource on top of the parts shared through BasicVizSource:
 * the 3D viewer, axes, camera accessor, mouse access and the three axis settings. Unlike
 * Plot2dSource, it stores the axis settings as passed in rather than reading them from Axes.
 * ComposeSource passes the settings taken from the same axes object.
 */
namespace ObservatoryLib
{
    public class Plot3dSource<TX, TY, TZ> : BasicVizSource where TX : struct, IReal<TX> where TY : struct, IReal<TY> where TZ : struct, IReal<TZ>
    {
        public IViewer3d View { get; private set; }
        public DynamicAxes3d<TX, TY, TZ> Axes { get; private set; }
        public SinglePhysicalAxisSettings XAxis { get; private set; }
        public SinglePhysicalAxisSettings YAxis { get; private set; }
        public SinglePhysicalAxisSettings ZAxis { get; private set; }
        public Camera3dAccessor<TX, TY, TZ> Camera { get; private set; }
        public MouseAccess3d Mouse { get; private set; }

        public Plot3dSource(IPlotSyncBase sync, Camera3dAccessor<TX, TY, TZ> camera, ColorController colorRange, IViewer3d view, DynamicAxes3d<TX, TY, TZ> axes, MouseAccess3d mouse, SinglePhysicalAxisSettings xAxis, SinglePhysicalAxisSettings yAxis, SinglePhysicalAxisSettings zAxis, IScreenShotSaver saver, IInteractionMenu menu, BackgroundInteractions background, SelectionManager selection) : base(sync, colorRange, saver, menu, background, selection)
        {
            View = view;
            Camera = camera;
            Axes = axes;
            Mouse = mouse;
            XAxis = xAxis;
            YAxis = yAxis;
            ZAxis = zAxis;
        }
    }
}
