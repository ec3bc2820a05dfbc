/*
 * Coordinate sets for 2D and 3D dimensions, with variants carrying an extra color value C. Each
 * concrete set keeps its values in the positional _Names list from CoordSet: X at 0, Y at 1, Z at
 * 2 in 3D, and C in the last slot. The color variants also map between their dimension enums with
 * and without C; ForStaticUse supplies a throwaway instance so generic code that knows only the
 * type arguments can reach those instance mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public abstract class CoordSetC<TDimC, TDim, TValue> : CoordSet<TDimC, TValue>
    {
        public CoordSetC(List<TValue> names) : base(names) { }

        public abstract TValue C { get; set; }
        public abstract CoordSet<TDim, TValue> ToCoordSetNoColor();
        public abstract CoordSetC<TDimC, TDim, TValue> Copy();


        /// <summary>
        /// The cast through object is needed because the compiler rejects a direct conversion
        /// between these generic types; as then yields null if TDimC does not match the chosen set,
        /// e.g. TDim of D3 with a TDimC other than D3C.
        /// </summary>
        public static CoordSetC<TDimC, TDim, TValue> ForStaticUse()
        {
            if (typeof(TDim) == typeof(D3))
            {
                return (object)new D3CSet<TValue>() as CoordSetC<TDimC, TDim, TValue>;
            }
            else if (typeof(TDim) == typeof(D2))
            {
                return (object)new D2CSet<TValue>() as CoordSetC<TDimC, TDim, TValue>;
            }
            throw new ArgumentException("C# is bullshit sometimes.");
        }

        public abstract TDim StaticGetAsTDim(TDimC dim);
        public abstract TDimC StaticGetAsTDimC(TDim dim);
    }

    public class D2Set<T>: CoordSet<D2, T>
    {

        public T X { get { return _Names[0]; } set { _Names[0] = value; } }
        public T Y { get { return _Names[1]; } set { _Names[1] = value; } }

        /// <summary>
        /// Two default-valued slots, null or zero depending on T.
        /// </summary>
        public D2Set() : this(new T[2]) { }
        public D2Set(List<T> names) : base(names) { }
        /// <summary>
        /// The params array is copied into a new list, so later changes to the caller's array do
        /// not reach the set.
        /// </summary>
        public D2Set(params T[] names) : this(names.ToList()) { }
    }

    public class D2CSet<T> : CoordSetC<D2C, D2, T>
    {
        public T X { get { return _Names[0]; } set { _Names[0] = value; } }
        public T Y { get { return _Names[1]; } set { _Names[1] = value; } }
        public override T C { get { return _Names[2]; } set { _Names[2] = value; } }

        public D2CSet() : this(new T[3]) { }
        public D2CSet(List<T> names) : base(names) { }
        public D2CSet(params T[] names) : this(names.ToList()) { }

        /// <summary>
        /// The new set has its own slots holding the current X and Y; C is dropped, and
        /// reference-type values are still shared between the two sets.
        /// </summary>
        public override CoordSet<D2, T> ToCoordSetNoColor()
        {
            return new D2Set<T>(X, Y);
        }

        public override CoordSetC<D2C, D2, T> Copy()
        {
            // The new set wraps its own copy of the backing list, so writes through either set do
            // not affect the other.
            return new D2CSet<T>(_Names.ToList());
        }

        /// <summary>
        /// Only X and Y map across; C has no 2D counterpart and lands in default, which throws.
        /// </summary>
        public override D2 StaticGetAsTDim(D2C dim)
        {
            switch(dim)
            {
                case D2C.X: return D2.X;
                case D2C.Y: return D2.Y;
                default: throw new ArgumentOutOfRangeException(nameof(dim));
            }
        }

        public override D2C StaticGetAsTDimC(D2 dim)
        {
            switch (dim)
            {
                case D2.X: return D2C.X;
                case D2.Y: return D2C.Y;
                default: throw new InvalidDimensionException<D2>(dim); 
            }
        }
    }

    public class D3Set<T> : CoordSet<D3, T>
    {

        public T X { get { return _Names[0]; } set { _Names[0] = value; } }
        public T Y { get { return _Names[1]; } set { _Names[1] = value; } }
        public T Z { get { return _Names[2]; } set { _Names[2] = value; } }

        public D3Set() : this(new T[3]) { }
        public D3Set(List<T> names) : base(names) { }
        public D3Set(params T[] names) : this(names.ToList()) { }
    }

    public class D3CSet<T> : CoordSetC<D3C, D3, T>
    {
        public T X { get { return _Names[0]; } set { _Names[0] = value; } }
        public T Y { get { return _Names[1]; } set { _Names[1] = value; } }
        public T Z { get { return _Names[2]; } set { _Names[2] = value; } }
        public override T C { get { return _Names[3]; } set { _Names[3] = value; } }

        public D3CSet() : this(new T[4]) { }
        public D3CSet(List<T> names) : base(names) { }
        public D3CSet(params T[] names) : this(names.ToList()) { }

        public override CoordSet<D3, T> ToCoordSetNoColor()
        {
            return new D3Set<T>(X, Y, Z);
        }

        /// <summary>
        /// Same shallow copy as the 2D set: a new backing list holding the same values.
        /// </summary>
        public override CoordSetC<D3C, D3, T> Copy()
        {
            return new D3CSet<T>(_Names.ToList());
        }

        public override D3 StaticGetAsTDim(D3C dim)
        {
            switch(dim)
            {
                case D3C.X: return D3.X;
                case D3C.Y: return D3.Y;
                case D3C.Z: return D3.Z;
                // C has no 3D axis counterpart and is rejected like any undefined value.
                case D3C.C: //fallthrough
                default:
                    throw new ArgumentOutOfRangeException(nameof(dim));
            }
        }

        public override D3C StaticGetAsTDimC(D3 dim)
        {
            switch (dim)
            {
                case D3.X: return D3C.X;
                case D3.Y: return D3C.Y;
                case D3.Z: return D3C.Z;
                // Only reached for values outside X, Y and Z, such as an integer cast to D3.
                default:
                    throw new InvalidDimensionException<D3>(dim);
            }
        }
    }
}
