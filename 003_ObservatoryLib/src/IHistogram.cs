/*
 * Histogram data source: display settings, binning by spec, point count and x range.
 */
namespace ObservatoryLib
{
    public interface IHistogram
    {
        HistogramDisplayInfo Settings { get; }
        
        BinnedValues GetBinnedValues(BinSpec spec);

        bool IsAllIntegers();

        int NumPoints { get; }
        
        double MinX { get; }

        double MaxX { get; }
    }
}
