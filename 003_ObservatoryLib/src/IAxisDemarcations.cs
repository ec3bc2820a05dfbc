/*
 * Produces the full tick set for an axis from a mark spec.
 */
namespace ObservatoryLib
{
    public interface IAxisDemarcations
    {
        TickSet AllTicks(AxisMarkSpec spec);
    }
}
