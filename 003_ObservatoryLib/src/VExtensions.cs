/*
 * Converts plain double vectors into V2 or V3 values that use Real on every axis.
 */
namespace ObservatoryLib
{
    public static class VExtensions
    {

        public static V2<Real, Real> ToV2(this Vector2d v) => new V2<Real, Real>(v.X, v.Y);
        public static V3<Real, Real, Real> ToV3(this Vector3d v) => new V3<Real, Real, Real>(v.X, v.Y, v.Z);
    }
}
