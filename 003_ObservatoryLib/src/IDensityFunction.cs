namespace ObservatoryLib
{
    public interface IDensityFunction : IHistogram
    {
        /// <summary>
        /// Take a set of contiguous Observatory bins of various bin widths and return an approximation
        /// of those bins as a larger number of very tiny, evenly-spaced bins.  This approximation will be
        /// very close but not identical to the original data.
        /// 
        /// Histograms use units of "number of data points in a range" while density functions use units of
        /// "number of data points in a range / width of the range".  When conversions between these schemes
        /// are made the term that converges (as n -> inf) is simply the width of the bin.  Use of this
        /// construct allows each function to calculate exactly what it needs to.  If this abstraction
        /// were not made you'd have a weird situation where To convert, a density function would
        /// have to ask for smaller and smaller bins, but a histogram would have to be regrouped into
        /// a larger number of bins after obtaining said smaller bins.
        /// 
        /// This construct allows one type of function to request a measurement from its source (histogram
        /// to discrete, discrete to approx/infinitesimal, approx to density etc.) done in a most un-silly
        /// way possible.
        /// </summary>
        /// <param name="totalPts">Total points that would have resulted from the approximation</param>
        BinnedValues GetSuperBinResolution(BinSpec spec, int totalPts);

        bool ShowAsCurve { get; }
    }
}
