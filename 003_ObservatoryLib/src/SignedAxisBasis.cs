using System.Linq;
using System.Linq.Expressions;

namespace ObservatoryLib
{
    /// <summary>
    /// A basis made of three signed axes: position, up and right.
    /// </summary>
    public struct SignedAxisBasis
    {
        /// <summary>
        /// The signed axis that position points along.
        /// </summary>
        public readonly SignedAxis pos;
        /// <summary>
        /// The signed axis that points up.
        /// </summary>
        public readonly SignedAxis up;
        /// <summary>
        /// The signed axis that points right.
        /// </summary>
        public readonly SignedAxis right;

        public readonly D3 RightAxis;
        public readonly D3 UpAxis;
        public readonly D3 PosAxis;

        /// <summary>
        /// Constructs a signed axis basis from a position, an up and a right axis.
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="up"></param>
        /// <param name="right"></param>
        public SignedAxisBasis(SignedAxis pos, SignedAxis up, SignedAxis right)
        {
            this.pos = pos;
            this.up = up;
            this.right = right;
            // The D3 axes are derived once here so callers can read them without converting the
            // signed axes again.
            RightAxis = DimHelpers.ToAxis(right);
            UpAxis = DimHelpers.ToAxis(up);
            PosAxis = DimHelpers.ToAxis(pos);
        }


        /// <summary>
        /// Standard basis with right along +X and up along +Y.
        /// </summary>
        public static SignedAxisBasis XpYp()
        {
            return FromRightAndUp(SignedAxis.Xp, SignedAxis.Yp);
        }
        public static SignedAxisBasis FromRightAndUp(SignedAxis right, SignedAxis up)
        {
            // Position is right cross up, so the basis is right-handed; for right Xp and up Yp
            // this gives Zp.
            var pos = DimHelpers.ToSignedAxis(DimHelpers.ToVector(right).Cross(DimHelpers.ToVector(up)));
            return new SignedAxisBasis(pos, up, right);
        }

        /// <summary>
        /// Compares only the three signed axes, since the D3 fields are derived from them.
        /// </summary>
        public bool IsEqual(SignedAxisBasis other)
        {
            return pos == other.pos && up == other.up && right == other.right;
        }

        public override string ToString()
        {
            return "Pos: " + pos.ToString() + ", Up: " + up.ToString() + ", Right: " + right.ToString();
        }
    }
}
