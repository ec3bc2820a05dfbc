/*
 * A dictionary that remembers key order. _Data holds values for lookup and _OrderedKeys holds the
 * keys in insertion or chosen order, and every method keeps the two in step under one lock.
 * Methods call each other while holding that lock, which works because a C# lock can be re-entered
 * on the same thread. Enumeration, Keys, Values and ValueAtIndex follow the key list order, while
 * AnyOrder returns an unordered copy.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;
using System.Runtime.CompilerServices;
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public class OrderedDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        IDictionary<TKey, TValue> _Data;
        List<TKey> _OrderedKeys = new List<TKey>();
        object _Baton = new object();

        public OrderedDictionary(IEnumerable<KeyValuePair<TKey, TValue>> items = null)
        {
            _Data = new Dictionary<TKey, TValue>();

            if (items != null)
            {
                foreach (var i in items)
                {
                    // Going through Add keeps the items in their enumeration order, and a
                    // duplicate key throws.
                    Add(i.Key, i.Value);
                }
            }
        }

        public void Add(TKey key, TValue value)
        {
            lock (_Baton)
            {
                // Adding to _Data first means a duplicate key throws ArgumentException before the
                // key list is touched, so no stray key is appended.
                _Data.Add(key, value);
                _OrderedKeys.Add(key);
            }
        }

        /// <exception cref="KeyNotFoundException">The property is retrieved and key does not exist in the collection.</exception>
        public TValue this[TKey key]
        {
            get 
            {
                lock (_Baton)
                {
                    return _Data[key];
                }
            }
            set
            {
                lock (_Baton)
                {
                    // Setting a key that is not present adds it to the lookup and appends it to the
                    // key list.
                    if (!_Data.ContainsKey(key))
                    {
                        _OrderedKeys.Add(key);
                    }
                    _Data[key] = value;
                }
            }
        }

        public bool TryRemove(TKey key)
        {
            lock (_Baton)
            {
                if (ContainsKey(key))
                {
                    Remove(key);
                    return true;
                }

                return false;
            }
        }

        public void Remove(TKey key)
        {
            lock (_Baton)
            {
                _Data.Remove(key);
                // List.Remove scans the list and drops the first match.
                _OrderedKeys.Remove(key);
            }
        }

        /// <exception cref="ArgumentException">An element with the same key already exists in the System.Collections.Generic.Dictionary`2.</exception>
        public void Insert(int index, TKey key, TValue value)
        {
            lock (_Baton)
            {
                // An index outside 0 to Count throws ArgumentOutOfRangeException here, before
                // _Data is changed.
                _OrderedKeys.Insert(index, key);
                _Data.Add(key, value);
            }
        }

        public bool AddOrReplace(TKey key, TValue newValue)
        {
            lock (_Baton)
            {
                // Returns true when an existing value was replaced in place, and false when the
                // pair was appended at the end.
                var res = TryReplace(key, newValue);

                if (!res)
                {
                    Add(key, newValue);
                }

                return res;
            }
        }

        public bool TryReplace(TKey key, TValue newValue)
        {
            lock (_Baton)
            {
                if (ContainsKey(key))
                {
                    // Removing the key and reinserting it at the saved index leaves it where it
                    // was. For keys a, b, c, replacing b saves index 1, gives a, c, then a, b, c
                    // again.
                    var index = IndexOf(key);
                    _OrderedKeys.Remove(key);
                    _OrderedKeys.Insert(index, key);
                    _Data[key] = newValue;
                    return true;
                }

                return false;
            }
        }

        public List<TKey> Keys
        {
            get
            {
                lock (_Baton)
                {
                    // Returns a copy, so callers may change or keep it without affecting the
                    // dictionary.
                    return new List<TKey>(_OrderedKeys);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_Baton)
                {
                    return _OrderedKeys.Count;
                }
            }
        }

        public List<TValue> Values
        {
            get
            {
                lock (_Baton)
                {
                    // Values are read in key list order, so Values[i] pairs with Keys[i].
                    return _OrderedKeys.Select(i => _Data[i]).ToList();
                }
            }
        }

        public bool ContainsKey(TKey key)
        {
            lock (_Baton)
            {
                return _Data.ContainsKey(key);
            }
        }

        public Dictionary<TKey, TValue> AnyOrder()
        {
            lock (_Baton)
            {
                // Returns a copy, so changes to it do not reach this dictionary.
                return new Dictionary<TKey, TValue>(_Data);
            }
        }

        public void Clear()
        {
            lock (_Baton)
            {
                _Data.Clear();
                _OrderedKeys.Clear();
            }
        }

        public void RenameKey(TKey old, TKey name)
        {
            lock (_Baton)
            {
                _Data.RenameKey(old, name);

                // The new key takes the old key's slot; renaming b to x in a, b, c gives a, x, c.
                var index = _OrderedKeys.IndexOf(old);
                _OrderedKeys.Remove(old);
                _OrderedKeys.Insert(index, name);
            }
        }

        public int IndexOf(TKey key)
        {
            lock (_Baton)
            {
                return _OrderedKeys.IndexOf(key);
            }
        }

        public TValue ValueAtIndex(int index)
        {
            lock(_Baton)
            {
                // An index outside the key list throws ArgumentOutOfRangeException from the list.
                return this[_OrderedKeys[index]];
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // The iterator reads the live key list without the lock. Adding or removing keys while
            // enumerating makes the List enumerator throw InvalidOperationException.
            foreach (var k in _OrderedKeys)
            {
                yield return new KeyValuePair<TKey, TValue>(k, _Data[k]);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class OrderedDictionaryExtensions
    {
        public static OrderedDictionary<TKey, TValue> ToOrderedDictionary<TKey, TValue>(this IEnumerable<TKey> keys, Func<TKey, TValue> getVal)
        {
            // getVal is called once per key in sequence order, and a repeated key throws from Add.
            return new OrderedDictionary<TKey, TValue>(keys.Select(i => new KeyValuePair<TKey, TValue>(i, getVal(i))));
        }
    }
}
