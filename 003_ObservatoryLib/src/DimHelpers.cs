using System;
using System.Collections.Generic;
using System.Linq;

using ObservatoryLib.Drawing;


namespace ObservatoryLib
{

    public static class DimHelpers
    {
        #region From Axis

        /// <summary>
        /// Only an exact signed unit vector is accepted, since the conversion goes through
        /// ToSignedAxis; anything else throws ArgumentException.
        /// </summary>
        public static D3 ToAxis(this Vector3d candidate)
        {
            return ToAxis(ToSignedAxis(candidate));
        }

        /// <summary>
        /// Convert a D3C to a D3.
        /// </summary>
        public static D3 ToAxis(this D3C axis)
        {
            // The colour channel C has no spatial axis, so it falls through to the throw.
            if (axis == D3C.X) return D3.X;
            else if (axis == D3C.Y) return D3.Y;
            else if (axis == D3C.Z) return D3.Z;
            else throw new ArgumentOutOfRangeException("Can't be color.");
        }

        /// <summary>
        /// Convert a SignedAxis to an unsigned axis.
        /// </summary>
        public static D3 ToAxis(this SignedAxis axis)
        {
            if (axis == SignedAxis.Xp || axis == SignedAxis.Xn) return D3.X;
            else if (axis == SignedAxis.Yp || axis == SignedAxis.Yn) return D3.Y;
            else if (axis == SignedAxis.Zp || axis == SignedAxis.Zn) return D3.Z;
            else throw new ArgumentException("Axis is not valid here.");
        }

        /// <summary>
        /// Convert a unit vector to a signed axis.
        /// </summary>
        public static SignedAxis ToSignedAxis(this Vector3d candidate)
        {
            // These are exact equality tests, so a vector that is only nearly unit length or
            // nearly axis-aligned, such as (0.9999999, 0, 0), throws below.
            if (candidate == Vector3d.UnitX) return SignedAxis.Xp;
            if (candidate == -Vector3d.UnitX) return SignedAxis.Xn;
            if (candidate == Vector3d.UnitY) return SignedAxis.Yp;
            if (candidate == -Vector3d.UnitY) return SignedAxis.Yn;
            if (candidate == Vector3d.UnitZ) return SignedAxis.Zp;
            if (candidate == -Vector3d.UnitZ) return SignedAxis.Zn;
            throw new ArgumentException("Vector must already be in a unit direction.");
        }

        /// <summary>
        /// Convert a signed axis to a strict axis.
        /// </summary>
        public static D3C ToAxisOrColor(this SignedAxis axis)
        {
            // Both directions of an axis map to the same D3C; for example, Yn becomes D3C.Y.
            return ToAxisOrColor(ToAxis(axis));
        }

        /// <summary>
        /// Convert an axis to a strict axis.
        /// </summary>
        public static D3C ToAxisOrColor(this D3 axis)
        {
            if (axis == D3.X) return D3C.X;
            if (axis == D3.Y) return D3C.Y;
            if (axis == D3.Z) return D3C.Z;
            throw new Exception("That axis is not valid here.");
        }


        /// <summary>
        /// Retrieve the direction this axis is facing.
        /// </summary>
        public static Vector3d ToVector(this D3 axis)
        {
            if (axis == D3.X) return new Vector3d(1, 0, 0);
            if (axis == D3.Y) return new Vector3d(0, 1, 0);
            if (axis == D3.Z) return new Vector3d(0, 0, 1);
            throw new ArgumentException("Axis is not valid here.");
        }

        /// <summary>
        /// Retrieve the directional unit vector this signed axis is facing.
        /// </summary>
        public static Vector3d ToVector(this SignedAxis axis)
        {
            if (axis == SignedAxis.Xp) return Vector3d.UnitX;
            if (axis == SignedAxis.Xn) return -Vector3d.UnitX;
            if (axis == SignedAxis.Yp) return Vector3d.UnitY;
            if (axis == SignedAxis.Yn) return -Vector3d.UnitY;
            if (axis == SignedAxis.Zp) return Vector3d.UnitZ;
            if (axis == SignedAxis.Zn) return -Vector3d.UnitZ;
            throw new ArgumentException("That signed axis is not valid here...");
        }

        /// <summary>
        /// Each 2D component is added to the 3D slot chosen for it, so if right and up are the same
        /// axis the two values sum there; for example, (2, 3) with X and X gives (5, 0, 0).
        /// </summary>
        public static Vector3d ToVector3d(this Vector2d v, D3 right, D3 up)
        {
            // An axis that is neither right nor up stays 0.
            double x = 0, y = 0, z = 0;
            switch (right)
            {
                case D3.X: x += v.X; break;
                case D3.Y: y += v.X; break;
                case D3.Z: z += v.X; break;
            }
            switch (up)
            {
                case D3.X: x += v.Y; break;
                case D3.Y: y += v.Y; break;
                case D3.Z: z += v.Y; break;
            }

            return new Vector3d(x, y, z);
        }
        #endregion

        #region Get/Set

        /// <summary>
        /// Get the value of this vector along the specified axis.
        /// </summary>
        public static double GetComponent(this Vector3d v, D3 axis)
        {
            // A dot product with a unit axis vector gives the same value as reading the field
            // directly.
            return v.Dot(axis.ToVector());
        }

        /// <summary>
        /// Get the value of this vector along the specified axis.
        /// </summary>
        public static double GetComponent(this Vector2d v, D2 axis)
        {
            if (axis == D2.X) return v.X;
            if (axis == D2.Y) return v.Y;
            throw new ArgumentOutOfRangeException("Only X and Y are valid here.");

        }

        /// <summary>
        /// Set the value of this vector component along the specified axis.
        /// </summary>
        public static Vector2d SetComponent(this Vector2d v, D2 axis, double value)
        {
            if (axis == D2.X) return new Vector2d(value, v.Y);
            if (axis == D2.Y) return new Vector2d(v.X, value);
            throw new ArgumentOutOfRangeException("Only X and Y are valid here.");
        }

        /// <summary>
        /// Get the component along the specified axis of each of a set of vectors.
        /// </summary>
        public static IEnumerable<double> GetComponent(this IEnumerable<Vector3d> v, D3 axis)
        {
            return v.Select(i => i.GetComponent(axis));
        }

        /// <summary>
        /// Get the component vector for the given axes.
        /// </summary>
        public static Vector2d GetComponents(this Vector3d v, D3 x, D3 y)
        {
            return new Vector2d(v.GetComponent(x), v.GetComponent(y));
        }

        /// <summary>
        /// Get the component vectors for the given axes.
        /// </summary>
        public static IEnumerable<Vector2d> GetComponents(this IEnumerable<Vector3d> v, D3 horizontal, D3 vertical)
        {

            return v.Select(i => i.GetComponents(horizontal, vertical));
        }

        /// <summary>
        /// Set the component of this vector along the specified axis.
        /// </summary>
        public static Vector3d SetComponent(this Vector3d v, D3 axis, double value)
        {
            // Vector3d may be a mutable struct here, so the caller's vector is updated only
            // through the returned copy.
            Vector3d update = new Vector3d(v.X, v.Y, v.Z);
            if (axis == D3.X)
            {
                update.X = value;
            }
            else if (axis == D3.Y)
            {
                update.Y = value;
            }
            else if (axis == D3.Z)
            {
                update.Z = value;
            }
            return update;
        }

        /// <summary>
        /// Convert a Vector2d to a Point
        /// </summary>
        public static Point ToPoint(this Vector2d value)
        {
            // The cast truncates toward zero, so -0.7 becomes 0 rather than -1.
            return new Point((int)value.X, (int)value.Y);
        }

        /// <summary>
        /// Set the component of a set of vectors along the specified axis.
        /// </summary>
        public static List<Vector3d> SetComponent(this List<Vector3d> v, D3 axis, List<double> toSet)
        {
            var returnValue = new List<Vector3d>();
            // toSet must have at least as many entries as v, or indexing throws; any extra entries
            // are ignored.
            for (int i = 0; i < v.Count(); ++i) returnValue.Add(v[i].SetComponent(axis, toSet[i]));
            return returnValue;
        }

        /// <summary>
        /// Set the component of a collection of vectors along the specified axis.
        /// </summary>
        public static List<Vector3d> SetComponent(this List<Vector3d> v, D3 axis, double toSet)
        {
            // This builds a list with the same value repeated once per vector and reuses the
            // per-element overload.
            return v.SetComponent(axis, Enumerable.Range(0, v.Count).Select(i => toSet).ToList());
        }


        /// <summary>
        /// Select a component from this vector like you would with dynamic types.
        /// </summary>
        public static double SelectComponent(this Vector3d v, D3 axis)
        {
            if (axis == D3.X) return v.X;
            else if (axis == D3.Y) return v.Y;
            else if (axis == D3.Z) return v.Z;
            throw new ArgumentException("Axis not valid here.");
        }

        /// <summary>
        /// Select components from a list of vectors like you would with dynamic types.
        /// </summary>
        public static List<double> SelectComponent(this List<Vector3d> v, D3 axis)
        {
            var returnValue = new List<double>();
            for (int i = 0; i < v.Count(); ++i) returnValue.Add(v[i].SelectComponent(axis));
            return returnValue;
        }
        #endregion
        #region Project / Rotate

        public static Vector3d ProjectOnto(this Vector3d u, D3 axis)
        {
            return u.ProjectOnto(axis.ToVector());
        }

        /// <summary>
        /// Rotate this vector by the specified angle (in radians, right handed) around
        /// one of the three cardinal axes.
        /// </summary>
        public static Vector3d RotateAboutSignedAxis(this Vector3d vector, SignedAxis axis, double angle)
        {
            // The angle is in radians, and the sign of the axis decides which way the rotation
            // turns.
            return Matrix3Extensions.RotationAboutSignedAxis(axis, angle) * vector;
        }

        /// <summary>
        /// Project this up to the closest perpendicular signed axis (on any axis).
        /// </summary>
        public static SignedAxis ClosestPerpendicularSignedAxis(this Vector3d v, D3 axis)
        {
            Vector3d subject = axis.ToVector();
            Vector3d candidateOne = v.NearestCardinalVector();

            // If v already lies along the given axis, either way, its nearest cardinal vector is
            // not perpendicular, so a perpendicular of the axis is used instead.
            if (candidateOne == subject || candidateOne == -1 * subject) candidateOne = VectorExtensions.AnyUnitPerpVector(subject).NearestCardinalVector();

            // This unitizes the vector so that ToSignedAxis, which needs an exact match, can take
            // it.
            return candidateOne.Unitize().ToSignedAxis();
        }
        #endregion

        /// <summary>
        /// Retrieve the other two axes that aren't this one.
        /// </summary>
        public static Tuple<D3, D3> OtherAxes(this D3 a)
        {
            if (a == D3.X) return new Tuple<D3, D3>(D3.Y, D3.Z);
            else if (a == D3.Y) return new Tuple<D3, D3>(D3.X, D3.Z);
            else if (a == D3.Z) return new Tuple<D3, D3>(D3.X, D3.Y);
            throw new ArgumentException("Unexpected axis...");
        }

        /// <summary>
        /// All D3 axes, in order form 0 to 2.
        /// </summary>
        public static List<D3> AllAxes()
        {
            // The order matches the enum order that CoordSet uses for its storage indices.
            return new List<D3> { D3.X, D3.Y, D3.Z };
        }

        /// <summary>
        /// All D3 axes along with the Color axis, of course.
        /// </summary>
        public static List<D3C> AllAxesOrColor()
        {
            return new List<D3C> { D3C.X, D3C.Y, D3C.Z, D3C.C };
        }
    }
}
