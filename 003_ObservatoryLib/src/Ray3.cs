/*
 * The 3D counterpart of Ray2: a ray with a unitized direction and the same line-intersection
 * steps, computed on Vector3d.
 */
using System.Numerics;

namespace ObservatoryLib
{
    public class Ray3
    {
        public Vector3d Origin { get; private set; }
        public Vector3d Direction { get; private set; }

        public Ray3(Vector3d Origin, Vector3d Direction)
        {
            this.Origin = Origin;
            this.Direction = Direction.Unitize();
        }

        /// <summary>
        /// Same steps as Ray2.IntersectionPoint. Apart from the NaN case, the result lies on
        /// other's line, and it also lies on this line only when the two lines actually meet, which
        /// in 3D requires them to be coplanar.
        /// </summary>
        public Vector3d IntersectionPoint(Ray3 other)
        {
            if (Origin == other.Origin)
                return Origin;
            if (Direction == other.Direction || Direction == -1 * other.Direction)
                return new Vector3d(double.NaN, double.NaN,double.NaN);
            var cd = other.Origin - Origin;
            var dot1 = cd.Dot(Direction);
            //this should be projection onto normal
            var dot2 = (dot1 * Direction) - cd;
            if (dot2.Length == 0)
                return other.Origin;
            var len = dot2.Length / dot2.Unitize().Dot(other.Direction);
            return other.Origin + (other.Direction * len);
        }

        public override string ToString()
        {
            return Origin.ToString() + "->" + Direction.ToString();
        }
    }
}
