/*
 * Four named corners of a rectangle, generic over the vector type, with a derived centre, bounds
 * and a corner-by-corner comparison. Min and Max are just the lowerLeft and upperRight corners, so
 * Bounds is only as ordered as the corners given.
 */
using System.Collections.Generic;

namespace ObservatoryLib
{
    public class RectangleFrame<TVector> where TVector : IV<TVector>
    {
        public TVector lowerLeft;
        public TVector lowerRight;
        public TVector upperRight;
        public TVector upperLeft;

        public RectangleFrame(TVector lowerLeft, TVector lowerRight, TVector upperRight, TVector upperLeft)
        {
            this.lowerLeft = lowerLeft;
            this.lowerRight = lowerRight;
            this.upperRight = upperRight;
            this.upperLeft = upperLeft;
        }

        /// <summary>
        /// Takes corners in the order lowerLeft, lowerRight, upperRight, upperLeft, the same order
        /// as Corners, so the two round-trip; the list needs at least four entries, and any further
        /// ones are ignored.
        /// </summary>
        public RectangleFrame(List<TVector> corners) : this(corners[0], corners[1], corners[2], corners[3])
        {

        }

        public List<TVector> Corners => new List<TVector>() { lowerLeft, lowerRight, upperRight, upperLeft };
        
        /// <summary>
        /// Applies FracToOther with 0.5 along the left edge and along the right edge, then between
        /// those two results.
        /// </summary>
        public TVector Center
        {
            get
            {
                var left = lowerLeft.FracToOther(upperLeft, .5);
                var right = lowerRight.FracToOther(upperRight, .5);
                return left.FracToOther(right, .5);
            }
        }
        
        public TVector Min
        {
            get
            {
                return lowerLeft;
            }
        }

        public TVector Max
        {
            get
            {
                return upperRight;
            }
        }

        public Bounds<TVector> Bounds
        {
            get
            {
                return new Bounds<TVector>(Min, Max);
            }
        }

        /// <summary>
        /// Compares the corners pairwise with ValueEquals; null answers false.
        /// </summary>
        public bool IsEquivalent(RectangleFrame<TVector> other)
        {
            if (other == null)
                return false;
            return lowerLeft.ValueEquals(other.lowerLeft) &&
                lowerRight.ValueEquals(other.lowerRight) &&
                upperRight.ValueEquals(other.upperRight) &&
                upperLeft.ValueEquals(other.upperLeft);
        }

        public override string ToString()
        {
            return Min + " -> " + Max;
        }
    }
}
