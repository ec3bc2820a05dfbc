/*
 * Builds tick marks for a real-valued axis from numeric demarcation points between spec.Min and
 * spec.Max, aiming near spec.TargetCount, using major or minor tick settings per point.
 */
using System.Collections.Generic;
using System.Linq;


namespace ObservatoryLib
{
    /// <summary>A tick mark description for Real axes, using AxisDemarcations to calculate the best options.</summary>
    public class RealAxisMarks : IAxisDemarcations
    {
        public TickSet AllTicks(AxisMarkSpec spec)
        {
            DemarcationPoint[] demarcationPoints = AxisDemarcations.NumericDemarcations(spec.Min, spec.Max, spec.TargetCount).ToArray();
            List<Tick> ticks = new List<Tick>();
            List<TickLabel> labels = new List<TickLabel>();
            foreach (DemarcationPoint p in demarcationPoints)
            {
                TickSettings s = p.IsMajor ? spec.Major : spec.Minor;
                // A point whose settings have Draw off gets neither a tick nor a label.
                if (s.Draw)
                {
                    ticks.Add(new Tick(p.Value, 0, s.Length, s.PixelThickness, s.Color));
                    // The value and both range ends are the point itself, with zero standoff rows.
                    labels.Add(new TickLabel(p.Value, p.Value, p.Value, p.Identifier, 0));
                }
            }
            return new TickSet(ticks.ToArray(), labels.ToArray());
        }
    }
}
