/*
 * Value type bundling zoom factor, center shift and data min and max. Assignment copies all four
 * fields.
 */
namespace ObservatoryLib
{
    public struct CoordinateConversionState
    {
        public double ZoomFactor;
        public double CenterShift;
        public double DataMin;
        public double DataMax;
    }
}
