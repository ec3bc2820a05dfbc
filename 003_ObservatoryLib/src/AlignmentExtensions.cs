/*
 * Maps each of the nine Alignment values onto a horizontal and a vertical AlignmentType, then
 * turns that type into an offset to add to an anchor point, so that a box of a given width or
 * height lands with that point on the anchor. Low means the left or top edge, Center the middle,
 * and High the right or bottom edge.
 */
using System;

namespace ObservatoryLib
{
    public static class AlignmentExtensions
    {
        public static AlignmentType X(this Alignment a)
        {
            if (a == Alignment.TopLeft || a == Alignment.CenterLeft || a == Alignment.BottomLeft) return AlignmentType.Low;
            if (a == Alignment.TopCenter || a == Alignment.CenterCenter || a == Alignment.BottomCenter) return AlignmentType.Center;
            // Right-column values, and any value not matched above, fall through to High.
            return AlignmentType.High;
        }

        public static AlignmentType Y(this Alignment a)
        {
            if (a == Alignment.TopLeft || a == Alignment.TopCenter || a == Alignment.TopRight) return AlignmentType.Low;
            if (a == Alignment.CenterLeft || a == Alignment.CenterCenter || a == Alignment.CenterRight) return AlignmentType.Center;
            return AlignmentType.High;
        }

        public static double XShift(this Alignment a, double w)
        {
            switch (X(a))
            {
                case AlignmentType.Low: return 0;
                // For width 100, Center gives -50, so the box spans -50..50 around the anchor, and
                // High gives -100.
                case AlignmentType.Center: return -w / 2;
                case AlignmentType.High: return -w;
            }
            throw new Exception("Unknown Alignment");
        }

        public static double YShift(this Alignment a, double h)
        {
            switch (Y(a))
            {
                case AlignmentType.Low: return 0;
                case AlignmentType.Center: return -h / 2;
                case AlignmentType.High: return -h;
            }
            throw new Exception("Unknown Alignment");
        }
    }
}
