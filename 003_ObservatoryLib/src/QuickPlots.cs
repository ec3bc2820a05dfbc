/*
 * Provides small ready-made visualisations: a screen-only pie chart built from a slice list, and a
 * 2D plot fixed to Real axes with an extra image accessor and optional equal axis scales.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class Pie2d : ScreenOnlyViz
    {
        public PieDiagram Pie { get; private set; }
        public PieChart Chart { get; private set; }

        public Pie2d(List<PieSlice> slices) : base()
        {
            Pie = new PieDiagram(slices);
            Chart = new PieChart(Pie);
            Sync.AddItem(Chart);
        }
    }

    public class Plot2d : Plot2d<Real, Real>
    {
        public ImageAccessor2d Images2 { get; private set; }

        public Plot2d(bool setScaleEquality = false) : base(ComposeSource())
        {
            Images2 = new ImageAccessor2d(Sync);
            if (setScaleEquality)
            {
                Axes.SetScaleEquality(true, true);
            }
        }

        /// <summary>
        /// Uses RealTime values on the X axis and Real on the Y axis.
        /// </summary>
        public static Plot2d<RealTime, Real> NewTimePlot()
        {
            return new Plot2d<RealTime, Real>();
        }
    }
}
