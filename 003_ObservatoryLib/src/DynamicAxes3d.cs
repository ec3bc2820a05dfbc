/*
 * Builds the three axes of a 3D plot, wires their gestures to the viewer and adds the equal-scale
 * widget. The widget starts with type None, so it stays hidden until SetAxisEqualSymbolType is
 * called. To decide which box faces to fill, the widget calls a closure built here that reports
 * which axes are currently held equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class DynamicAxes3d<TX, TY, TZ> : PhysicalSyncableBase<Point3<TX, TY, TZ>, V3<TX, TY, TZ>> where TX : IReal<TX> where TY : IReal<TY> where TZ : IReal<TZ>
    {
        public const double TickRefLength = .02;
        public DynamicSingleAxis3<TX, TY, TZ> X;
        public DynamicSingleAxis3<TX, TY, TZ> Y;
        public DynamicSingleAxis3<TX, TY, TZ> Z;
        private AxisEqualSymbol3d<TX, TY, TZ> _EqSymbol;

        public DynamicAxes3d(IViewer3d view) : base("plottablebase")
        {
            // Starts from the axes flagged in ScaleEqualAxes. It keeps the first of them, plus any
            // whose visible side length is within 0.1% of the first's. For example, flags X, Y and
            // Z with sides 10, 10.005 and 12 give X and Y, since 10.005/10 − 1 = 0.0005 but 12/10
            // − 1 = 0.2.
            Func<RectangularSolid, D3[]> GetAxesHeldEqual =
                volume =>
                {
                    D3[] heldEqual = view.ScaleEqualAxes.ToDictionary().Where(i => i.Value).Select(i => i.Key).ToArray();
                    // When no axis is flagged, the empty array makes the widget fill no faces.
                    if (heldEqual.Length == 0)
                        return heldEqual;
                    List<D3> trueHeldEqual = new List<D3> { heldEqual[0] };
                    if (heldEqual.Length > 0)
                    {
                        Vector3d sides = volume.SideLengths;
                        double len = sides.GetComponent(heldEqual[0]);
                        for (int i = 1; i < heldEqual.Length; i++)
                            if (Math.Abs(sides.GetComponent(heldEqual[i]) / len - 1) < .001)
                                trueHeldEqual.Add(heldEqual[i]);
                    }
                    heldEqual = trueHeldEqual.ToArray();
                    return heldEqual;
                } ;


            X = new DynamicSingleAxis3<TX, TY, TZ>(D3.X);
            Y = new DynamicSingleAxis3<TX, TY, TZ>(D3.Y);
            Z = new DynamicSingleAxis3<TX, TY, TZ>(D3.Z);

            AddSingleAxis(X, view);
            AddSingleAxis(Y, view);
            AddSingleAxis(Z, view);
            _EqSymbol = new AxisEqualSymbol3d<TX, TY, TZ>(AxisEqualSymbolType.None, GetAxesHeldEqual);
            AddChildToTree(_EqSymbol, -1);
        }

        public void SetAxisEqualSymbolType(AxisEqualSymbolType symbolType)
        {
            _EqSymbol.SetSymbolType(symbolType);
        }
        private void AddSingleAxis(DynamicSingleAxis3<TX, TY, TZ> ax, IViewer3d view)
        {
            AddChildToTree(ax, -1);
            ax.Pan += (a, f, d) => view.Pan(f, new MouseDragDataD3(d.DragStart, d.DragCurrent, d.IsResetting, a));
            // Double-click calls ResetSingleAxis with the clicked axis, whereas the 2D axes call
            // Reset.
            ax.DoubleClick += a => view.ResetSingleAxis(a);
            ax.MouseWheel += (a, i) => view.Zoom(i, a);
        }

        public override Bounds<V3<TX, TY, TZ>> DataMinMax()
        {
            return null; // This is not data: the axes are fit to this... 
        }
    }
}
