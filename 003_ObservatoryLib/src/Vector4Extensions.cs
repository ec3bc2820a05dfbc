/*
 * Reads and writes Vector4d components chosen by an axis selector, where X, Y and Z map to their
 * own components and the color channel C maps to W. D3 selectors go through
 * DimHelpers.ToAxisOrColor and then share the D3C switch. GetComponents reads two selections into
 * a Vector2d.
 */
using System;


namespace ObservatoryLib
{
    public static class Vector4Extensions 
    {

        /// <summary>
        /// W is dropped and the other components are not divided by it.
        /// </summary>
        public static Vector3d ToVector3d(this Vector4d v)
        {
            return new Vector3d(v.X, v.Y, v.Z);
        }

        #region Component Selection
        public static double GetComponent(this Vector4d v, D3 axis)
        {
            return v.GetComponent(DimHelpers.ToAxisOrColor(axis));
        }
        public static double GetComponent(this Vector4d v, D3C axis)
        {
            switch (axis)
            {
                case D3C.X:
                    return v.X;
                case D3C.Y:
                    return v.Y;
                case D3C.Z:
                    return v.Z;
                case D3C.C:
                    return v.W;
                // Any selector other than X, Y, Z or C throws.
                default:
                    throw new ArgumentException("Invalid axis or color.");
            }
        }

        /// <summary>
        /// The changed vector comes back as the return value, so callers must use that result.
        /// </summary>
        public static Vector4d SetComponent(this Vector4d v, D3C axis, double value)
        {
            switch (axis)
            {
                case D3C.X:
                    v.X = value;
                    break;
                case D3C.Y:
                    v.Y = value;
                    break;
                case D3C.Z:
                    v.Z = value;
                    break;
                case D3C.C:
                    v.W = value;
                    break;
                default:
                    throw new ArgumentException("Invalid axis or color.");
            }

            return v;
        }
        #endregion

        /// <summary>
        /// With x = y the result holds the same component twice.
        /// </summary>
        public static Vector2d GetComponents(this Vector4d v, D3 x, D3 y)
        {
            return new Vector2d(v.GetComponent(x), v.GetComponent(y));
        }
        public static Vector2d GetComponents(this Vector4d v, D3C x, D3C y)
        {
            return new Vector2d(v.GetComponent(x), v.GetComponent(y));
        }
    }
}
