using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// For storing values of things indexed by a key.
    /// </summary>
    public class CoordSet<TDim, TValue> : ICoordSet<TDim, TValue>
    {
        /// <summary>
        /// Values are stored in the declaration order of TDim's enum values, as MakeIndices
        /// assigns.
        /// </summary>
        protected List<TValue> _Names;
        Dictionary<TDim, int> _Indices;

        public CoordSet(List<TValue> values)
        {
            _Indices = MakeIndices();
            // One value is required for each enum member of TDim; for example, D3CSet needs
            // exactly four.
            if (values.Count != _Indices.Count) throw new Exception("Incorrect number of values for CoordSet");
            // The caller's list is kept by reference, so later changes through either side affect
            // both.
            _Names = values;
        }

        /// <summary>
        /// Iterate through the values, returning the count that satisfy the predicate.
        /// </summary>
        public int Count(Func<TValue, bool> predicate)
        {
            return _Names.Count(predicate);
        }

        /// <summary>
        /// Counts the number of things within our CoordSet that are equal to
        /// the given value.
        /// </summary>
        public int CountOfEquality(TValue value)
        {
            // A null check is done first so that Equals is never called on a null element.
            if (value == null) return _Names.Count(i => i == null);
            return _Names.Count(i => i != null && i.Equals(value));
        }

        /// <summary>
        /// Return true if any of the names satisfy the predicate.
        /// </summary>
        public bool Any(Func<TValue, bool> predicate)
        {
            return _Names.Any(predicate);
        }

        /// <summary>
        /// Return true is all the names satisfy the predicate.
        /// </summary>
        public bool All(Func<TValue, bool> predicate)
        {
            return _Names.All(predicate);
        }

        /// <summary>
        /// Copy the values of this coord set into an array.
        /// </summary>
        public TValue[] ToArray()
        {
            return _Names.ToArray();
        }

        /// <summary>
        /// Copy the values of this coordinate set into a list.
        /// </summary>
        public List<TValue> ToList()
        {
            return _Names.ToList();
        }

        public TValue this[TDim dim]
        {
            // An unknown key makes the dictionary lookup throw KeyNotFoundException.
            get { return _Names[_Indices[dim]]; }
            set { _Names[_Indices[dim]] = value; }
        }


        public Dictionary<TDim, TValue> ToDictionary()
        {
            return _Indices.ToDictionary(i => i.Key, j => _Names[j.Value]);
        }

        public CoordSet<TDim, TValue> Copy()
        {
            // This passes a new list instance, so the copy and the original have separate
            // storage.
            return new CoordSet<TDim, TValue>(_Names.ToList());
        }

        private Dictionary<TDim, int> MakeIndices()
        {
            // If two enum members share a numeric value, Add throws on the duplicate key.
            var enumvalues = Enum.GetValues(typeof(TDim)).Cast<TDim>().ToList();
            var indices = new Dictionary<TDim, int>();
            for (int i = 0; i < enumvalues.Count; ++i) indices.Add(enumvalues[i], i);
            return indices;
        }
    }

    public static class CoordSetExtensions
    {
        /// <summary>
        /// The colour bounds are sanitized along with the spatial ones, and the same set is
        /// modified and returned.
        /// </summary>
        public static D3CSet<Bounds<T>> Sanitize<T>(this D3CSet<Bounds<T>> bounds)
             where T : IVal<T>
        {
            bounds.X = bounds.X.Sanitize();
            bounds.Y = bounds.Y.Sanitize();
            bounds.Z = bounds.Z.Sanitize();
            bounds.C = bounds.C.Sanitize();
            return bounds;
        }

        public static D2CSet<Bounds<T>> Sanitize<T>(this D2CSet<Bounds<T>> bounds)
            where T : IVal<T>
        {
            bounds.X = bounds.X.Sanitize();
            bounds.Y = bounds.Y.Sanitize();
            bounds.C = bounds.C.Sanitize();
            return bounds;
        }

        public static D3Set<Bounds<T>> Sanitize<T>(this D3Set<Bounds<T>> bounds)
            where T : IVal<T>
        {
            // Missing axis bounds are filled with sanitized defaults before every axis is
            // sanitized again.
            if (bounds.X == null) bounds.X = new Bounds<T>().Sanitize();
            if (bounds.Y == null) bounds.Y = new Bounds<T>().Sanitize();
            if (bounds.Z == null) bounds.Z = new Bounds<T>().Sanitize();

            bounds.X = bounds.X.Sanitize();
            bounds.Y = bounds.Y.Sanitize();
            bounds.Z = bounds.Z.Sanitize();
            return bounds;
        }

        public static D2Set<Bounds<T>> Sanitize<T>(this D2Set<Bounds<T>> bounds)
            where T : IVal<T>
        {
            if (bounds.X == null) bounds.X = new Bounds<T>().Sanitize();
            if (bounds.Y == null) bounds.Y = new Bounds<T>().Sanitize();

            bounds.X = bounds.X.Sanitize();
            bounds.Y = bounds.Y.Sanitize();
            return bounds;
        }

        public static D3Set<Bounds<T>> ToCoordSet3<T>(this D3CSet<Bounds<T>> values)
            where T : IVal<T>
        {
            // The colour bounds are dropped, and the Bounds objects are shared rather than cloned.
            return new D3Set<Bounds<T>>(new Bounds<T>[] { values.X, values.Y, values.Z });
        }

        public static D2Set<Bounds<T>> ToCoordSet2<T>(this D2CSet<Bounds<T>> values)
            where T : IVal<T>
        {
            return new D2Set<Bounds<T>>(new Bounds<T>[] { values.X, values.Y });
        }
    }
}
