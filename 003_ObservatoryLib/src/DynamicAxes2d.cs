/*
 * Holds an X axis and a Y axis as children. It forwards each axis's pan, double-click and wheel
 * gestures to the viewer, tagged with the axis that raised them.
 */
namespace ObservatoryLib
{
    public class DynamicAxes2d<TX, TY> : PhysicalSyncableBase<Point2<TX, TY>, V2<TX, TY>> where TX : IReal<TX> where TY : IReal<TY>
    {
        public const double TickRefLength = .02;
        public DynamicSingleAxis2<TX, TY> X;
        public DynamicSingleAxis2<TX, TY> Y;

        public DynamicAxes2d(IViewer2d view) : base("plottablebase")
        {
            X = new DynamicSingleAxis2<TX, TY>(D2.X);
            Y = new DynamicSingleAxis2<TX, TY>(D2.Y);
            AddSingleAxis(X, view);
            AddSingleAxis(Y, view);
        }

        private void AddSingleAxis(DynamicSingleAxis2<TX, TY> ax, IViewer2d view)
        {
            AddChildToTree(ax, -1);
            // The drag data is rebuilt with the axis a added, so the viewer knows which axis was
            // dragged.
            ax.Pan += (a, f, d) => view.Pan(f, new MouseDragDataD2(d.DragStart, d.DragCurrent, d.IsResetting, a));
            ax.DoubleClick += a => view.Reset(a);
            ax.MouseWheel += (a, i) => view.Zoom(i, a);
        }

        /// <summary>
        /// Returning null keeps the axes from counting toward the data bounds.
        /// </summary>
        public override Bounds<V2<TX, TY>> DataMinMax()
        {
            return null; // This is not data: the axes are fit to this... 
        }
    }
}
