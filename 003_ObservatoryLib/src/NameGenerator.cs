/*
 * Maps integer indexes to Name values, creating a Name from a fresh GUID the first time an index
 * is read. Every access goes through one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    ///<remarks>same name can never be assigned to two indexes</remarks>
    public class NameGenerator
    {
        object _Baton = new object();
        UniqueDictionary<int, Name> _Map = new UniqueDictionary<int, Name>();

        public NameGenerator()
        {

        }

        public Name this[int index] 
        { 
            get
            {
                lock (_Baton)
                {
                    // Any read of an index creates its entry, so even a lookup-only read adds a
                    // name to AllNames.
                    if (!_Map.ContainsKey(index))
                    {
                        _Map.Add(index, new Name(Guid.NewGuid()));
                    }

                    return _Map.Value(index);
                }
            }
        }

        public bool Contains(Name id)
        {
            lock (_Baton)
            {
                return _Map.ContainsValue(id);
            }
        }

        public void Remove(int index)
        {
            lock (_Baton)
            {
                _Map.Remove(index);
            }
        }

        public Name[] AllNames()
        {
            lock (_Baton)
            {
                // ToArray returns a copy, so later additions or removals do not change the
                // returned array.
                return _Map.Values().ToArray();
            }
        }
    }
}
