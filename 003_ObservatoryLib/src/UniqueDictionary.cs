/*
 * Holds a one-to-one map in two dictionaries, key to value and value to key, so that either side
 * can be looked up directly; keys must be unique and so must values. Add, Remove and Clear change
 * both dictionaries under one lock, and the lookups take the same lock. CopyFreeEnumerator hands
 * out _Forward without taking it.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class UniqueDictionary<TKey, TValue>
    {
        private Dictionary<TKey, TValue>    _Forward    = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Mirror of _Forward with key and value swapped; its key set equals _Forward's value set,
        /// which Values and ContainsValue rely on.
        /// </summary>
        private Dictionary<TValue, TKey>    _Backward   = new Dictionary<TValue, TKey>();
        private object                      _Baton      = new object();

        public int Count {
            get{
                lock(_Baton)
                    return _Forward.Count;
            }
        }
        public List<TKey> KeysList()
        {
            lock (_Baton)
                return _Forward.Keys.ToList();
        }
        public List<TValue> Values()
        {
            lock (_Baton)
                return _Backward.Keys.ToList();
        }

        public void Add(TKey key, TValue value)
        {
            lock (_Baton)
            {
                // Adding an existing key, or a value already mapped from another key, makes
                // Dictionary.Add throw ArgumentException.
                _Forward.Add(key, value);
                _Backward.Add(value, key);
            }
        }

        public bool Remove(TKey key)
        {
            lock (_Baton)
            {
                // Reads the value first so that its reverse entry can be removed; an absent key
                // makes this indexer throw KeyNotFoundException rather than returning false.
                var v = _Forward[key];
                var r = _Forward.Remove(key);
                _Backward.Remove(v);
                return r;
            }
        }

        public void Clear()
        {
            lock (_Baton)
            {
                _Forward.Clear();
                _Backward.Clear();
            }
        }

        public TValue GetValueFromKey(TKey key)
        {
            lock (_Baton)
                return _Forward[key];
        }

        public TKey GetKeyFromValue(TValue value)
        {
            lock (_Baton)
                return _Backward[value];
        }

        //same things, shorter
        public TValue Value(TKey key)
        {
            lock (_Baton)
                return _Forward[key];
        }

        public TKey Key(TValue value)
        {
            lock (_Baton)
                return _Backward[value];
        }

        public bool ContainsKey(TKey key)
        {
            lock (_Baton)
                return _Forward.ContainsKey(key);
        }

        public bool ContainsValue(TValue value)
        {
            lock (_Baton)
                return _Backward.ContainsKey(value);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_Baton)
                return _Forward.TryGetValue(key, out value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // True only when the key is stored with this very value.
            lock (_Baton)
                return _Forward.TryGetValue(item.Key, out var v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (_Baton)
            {
                var i = arrayIndex;
                // Writes entries from arrayIndex onward in _Forward's enumeration order; an array
                // too short for them throws IndexOutOfRangeException.
                foreach (var kvp in _Forward)
                    array[i++] = kvp;
            }
        }

        public bool IsReadOnly => false;

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            lock (_Baton)
            {
                // Removes only when the key currently maps to exactly this value; Contains and
                // Remove take the lock again, which the reentrant lock allows.
                if (!Contains(item))
                    return false;
                return Remove(item.Key);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (_Baton)
            {
                // Returns the enumerator of the live _Forward dictionary, not of a copy.
                return _Forward.GetEnumerator();
            }
        }

        /// <summary>
        /// UNSAFE: Do not modify the underlying dictionary. Use this to avoid making copies if your thread safety is guaranteed (i.e.
        /// you are the only thing modifying the list).
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> CopyFreeEnumerator()
        { 
            return _Forward;
        }

    }
}
