using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Data.SqlTypes;
using System.Xml.Serialization;

namespace ObservatoryLib
{
    /// <summary>
    /// An IrregularSingleBuffer is a resizable array that allows named slices to be inserted, removed and edited with data.
    /// As items are deleted, they are moved into a bank of free slots that can be used for new items of the same length, or
    /// if they are temporary items that are added and removed frequently, they are not deleted, and are simply reused.
    /// Using this data structure, we get some of the advantages of Scene Objects. Doing so also greatly reduces
    /// the effort required to update GPU buffers every frame.
    /// </summary>
    public class IrregularSingleBuffer
    {
        /// <summary>
        /// All public members take this lock except InsistWriteUpdateDirect, so state read there
        /// can change underneath a caller on another thread.
        /// </summary>
        private object _Baton = new object(); 
        /// <summary>
        /// Maps each live name to the range it occupies in _Buffer; after a serialize every entry
        /// points inside _Buffer and no two ranges overlap.
        /// </summary>
        private Dictionary<Name, Slot> _Items = new Dictionary<Name, Slot>();
        /// <summary>
        /// Freed slots keyed by their exact length, so a slot is only handed to a new item of that
        /// same length and the queue hands out the oldest first.
        /// </summary>
        private Dictionary<int, Queue<Slot>> _Free = new Dictionary<int, Queue<Slot>>();
        /// <summary>
        /// Null until the first SerializeBuffers call, which triggers a full rebuild.
        /// </summary>
        private float[] _Buffer;

        /// <summary>
        /// First index past the packed items; new items that find no free slot are appended from
        /// here.
        /// </summary>
        private int _ReserveStart;

        // Flag that is false if not changes have been made since last serialization
        private bool _OutDated = true;

        // Names of items that need to be removed before the next serialize
        // If a name is here and pending additoins, it has been updated.
        private HashSet<Name> _PendingRemovals = new HashSet<Name>();

        // Names of courses that neeed to be added before the next serialize
        // If a name is here, it has been added and its copy ready
        private Dictionary<Name, List<float[]>> _PendingAdditions = new Dictionary<Name, List<float[]>>();
        
        /// <summary>
        /// Returns a copy, so later writes to _Buffer do not change the returned chunk.
        /// </summary>
        private float[] GetSlot(Slot slot)
        {
            float[] r = new float[slot.Length];
            Array.Copy(_Buffer, slot.Start, r, 0, slot.Length);
            return r;
        }
        /// <summary>
        /// Provides the underlying buffer and the start offset of the named item without locking or checking.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dest"></param>
        /// <param name="offset"></param>
        public void InsistWriteUpdateDirect(Name name, out float[] dest, out int offset)
        {
            // No lock and no check: an unknown name throws KeyNotFoundException, and a rebuild can
            // replace _Buffer so the returned array goes stale.
            dest = _Buffer;

            // InsistWriteUpdate directly to the array but relies on exisitng mapping one-to-one in uniqueness with the provided name values
            // No name is ever ensured to be unique. It is the responsibility of the calling code to double check this.
            offset = _Items[name].Start;
        }

        /// <summary>
        /// Provides the underlying buffer and the start offset of the named item if it is present and has no pending changes.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="dest"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public bool CanWriteUpdateDirect(Name name, out float[] dest, out int offset)
        {
            lock(_Baton)
            {
                dest = null;
                offset = 0;

                // A pending change means the item will move or be rewritten on the next serialize,
                // so a direct write now could be lost or land in another item's slot.
                if (_Items.ContainsKey(name) && !_PendingAdditions.ContainsKey(name) && !_PendingRemovals.Contains(name))
                {
                    dest = _Buffer;
                    offset = _Items[name].Start;
                    return true;
                }
            }
            return false;                
        }

        // Write to internal buffer
        private void WriteToSlot(float[] values, Slot slot)
        {
            Array.Copy(values, 0, this._Buffer, slot.Start, slot.Length);
        }

        /// <summary>
        /// O(n) where n is the size of the item and this buffer, respectively
        /// </summary>
        /// <param name="id"></param>
        /// <param name="values"></param>
        public void AddOrUpdateItem(Name id, float[] values)
        {
            lock(_Baton)
            {
                _OutDated = true;
                if (_Items.ContainsKey(id))
                {
                    // The old slot is released on the next serialize unless the new data has the
                    // same length, in which case SerializeBuffers writes it in place.
                    _PendingRemovals.Add(id);
                }
                if (_PendingAdditions.ContainsKey(id))
                {
                    // Replaces any chunks queued by AddItem, unlike AddItem which appends.
                    _PendingAdditions[id] = new List<float[]>() { values };
                }
                else
                {
                    _PendingAdditions.Add(id, new List<float[]>() { values });
                }                
            }
        }

        /// <summary>
        /// When a new overlapping id is added, add to existing
        /// O(n) where n is the size of the item and this buffer, respectively
        /// </summary>
        /// <param name="id"></param>
        /// <param name="values"></param>
        public void AddItem(Name id, float[] values)
        {
            lock(_Baton)
            {
                _OutDated = true;
                if (!_PendingAdditions.TryGetValue(id, out var l))
                {
                    l = new List<float[]>();
                    _PendingAdditions.Add(id, l);
                }

                // Only the first call copies the current contents into the pending list; later
                // calls skip it because the name is already pending removal, so the existing data
                // is carried once and the new chunks follow it.
                if (_Items.ContainsKey(id) && !_PendingRemovals.Contains(id))
                {
                    _PendingRemovals.Add(id);
                    l.Add(GetSlot(_Items[id]));
                }

                l.Add(values);
            }
        }

        /// <summary>
        /// O(n) where n is the size of the item and this buffer, respectively
        /// </summary>
        /// <param name="id"></param>
        /// <param name="values"></param>
        public void UpdateItem(Name id, float[] values)
        {
            lock (_Baton)
            {
                // A live item is overwritten in place with values.Length floats; a longer array
                // throws and a shorter one leaves the old tail, so callers must keep the length
                // unchanged. Pending data replaces the slot at the next serialize, so an item
                // with pending data takes the values there instead.
                if (_Items.ContainsKey(id) && !_PendingAdditions.ContainsKey(id))
                {
                    WriteToSlot(values, _Items[id]);       
                }
                else 
                {
                    if(_PendingAdditions.ContainsKey(id))
                    {
                        _PendingAdditions[id] = new List<float[]>() { values };
                        _OutDated = true;
                    }
                    // Item is not in buffer and should not be updated
                }
            }
        }

        /// <summary>
        /// The length of this item in this buffer
        /// O(1), where n is the number of items in this buffer
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public int ItemLength(Name name)
        {
            lock (_Baton)
            {
                var currentPresent = _Items.ContainsKey(name);
                var pendingRemoval = _PendingRemovals.Contains(name);
                // Pending data takes precedence, as the summed length of all queued chunks, for
                // example chunks of 6 and 9 give 15.
                if (_PendingAdditions.ContainsKey(name))
                {
                    return _PendingAdditions[name].Sum(i => i.Length);
                }
                if (pendingRemoval)
                {
                    return 0;
                }
                if (currentPresent)
                {
                    return _Items[name].Length;
                }                
                return 0;
            }
        }

        /// <summary>
        /// Concatenate two arrays that can be null
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float[] Concat(float[] a, float[] b)
        {            
            // When either side is null the other array itself is returned, not a copy.
            if (a == null)
            {
                return b;
            }
            if(b == null)
            {
                return a;
            }
            float[] r = new float[a.Length + b.Length];
            Array.Copy(a, r, a.Length);
            Array.Copy(b, 0, r, a.Length, b.Length);
            return r;
        }

        /// <summary>
        /// Taking a dictionary where the list of values might be many chunk per key,
        /// flatten that dictionary to only one chunk per key.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Dictionary<Name, float[]> Flatten(Dictionary<Name, List<float[]>> values)
        {
            Dictionary<Name, float[]> r = new Dictionary<Name, float[]>();
            // Chunks are laid end to end in list order, for example lengths 3 and 4 give one array
            // of 7 with the second chunk at offset 4.
            foreach(var kvp in values)
            {
                int len = 0;
                for(int i = 0; i < kvp.Value.Count; i++)
                {
                    len += kvp.Value[i].Length;
                }
                float[] f = new float[len];
                int cursor = 0;
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    int length = kvp.Value[i].Length;
                    Array.Copy(kvp.Value[i], 0, f, cursor, length);
                    cursor += length;
                }
                r.Add(kvp.Key, f);
            }

            return r;
        }


        /// <summary>
        /// O(1) where n is the number of items in this buffer
        /// </summary>
        /// <param name="id"></param>
        public void ReleaseItem(Name id)
        {
            lock (_Baton)
            {
                _OutDated = true;
                // A name that is both live and pending addition only loses its pending data here;
                // its live slot stays until another call marks it.
                if (_PendingAdditions.ContainsKey(id))
                {
                    _PendingAdditions.Remove(id);
                }
                else if (_Items.ContainsKey(id))
                {
                    _PendingRemovals.Add(id);
                }
            }
        }

        /// <summary>
        /// Flushes buffer and frees memory
        /// </summary>
        public void Clear()
        {
            lock(_Baton)
            {
                _OutDated = true;
                _PendingAdditions.Clear();
                // Every live item is scheduled for removal; memory is only given back on the next
                // serialize.
                _PendingRemovals = new HashSet<Name>(_Items.Keys);
            }
        }
            
        /// <summary>
        /// Index of this item in the buffer.
        /// In the case of triangles, this would be the index of the corresponding first vertex element
        /// O(1) where n is the number of items in this buffer
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int GetAbsoluteStartIndexOfItem(Name id)
        {
            lock (_Baton)
            {
                if (!_Items.ContainsKey(id))
                {
                    throw new Exception("Cannot get index of item that is not contained in this buffer.");
                }
                return _Items[id].Start;
            }
        }

        /// <summary>
        /// The number of items in the buffer
        /// O(1)
        /// </summary>
        /// <returns></returns>
        public int NumItems()
        {
            lock (_Baton)
            {
                return _Items.Count;
            }
        }

        /// <summary>
        /// An enumeration of the names of the items in this buffer
        /// O(n)
        /// </summary>
        /// <returns></returns>
        public List<Name> ItemNames()
        {
            lock(_Baton)
            {
                // Pending additions count as present and pending removals as absent even though
                // _Items still holds them; a name in both sets has been updated and is kept.
                return _Items.Keys
                    .Concat(_PendingAdditions.Keys)
                    .Distinct()
                    .Except(_PendingRemovals.Except(_PendingAdditions.Keys))
                    .ToList();
            }
        }

        /// <summary>
        /// The maximum index of the underlying buffer (not necessarily all filled) plus one, or 0
        /// before the first serialization allocates it.
        /// </summary>
        /// <returns></returns>
        public int MaxIndexUpperBound()
        {
            lock (_Baton)
            {
                return _Buffer == null ? 0 : _Buffer.Length;
            }
        }

        /// <summary>
        /// Recompute anything that has been added or removed since the last serialization that requires
        /// whole-buffer changes.
        /// Since we cannot recreate the entire buffer every frame, this method assigns new slot to render
        /// items that have been updated. Initially, no free slots will exist and any update is actually
        /// a fresh assignment at the end of the buffer, and that assignment is memorized. Because items
        /// also undergo little sematic change, the slot they are assigned on the first insertion will likely
        /// be reused upon subsequent updates. When rendered items are removed, their slot is added to a Queue
        /// of free slots that the next item of the same length can utilize if available. This method will 
        /// regenerate the entire buffer and clear the free slots if the buffer is out of space.
        /// </summary>
        /// <returns></returns>
        public bool SerializeBuffers(out float[] buffer)
        {
            lock(_Baton)
            {
                var updated = _OutDated;
                // Reset before the work, so changes made after this call mark the buffer again.
                _OutDated = false; // reset outdated flag

                // calculate entire buffer from scratch
                if (_Buffer == null)
                {                    
                    // serialize entire buffer and return it
                    ReserializeAll();
                    buffer = _Buffer;
                    return true;
                }

                // no items added or removed changed since last serialization
                if (!updated)
                {
                    Shorthand.Start("SerializeBuffers2");
                    buffer = _Buffer;
                    Shorthand.Stop("SerializeBuffers2");
                    return false;
                }

                // _Free cannot be cleared, as updates to arrays of the exact same size should call the free version

                // 1) serialize removed into _Free
                var removals = _PendingRemovals.Distinct().Intersect(_Items.Keys).ToList();

                // _PendingAdditions dictionary entries are stored separately as flattened from here, then any that
                // can reuse an _Items slot are taken out of the flattened dictionary and from the lists
                var toAdd = Flatten(_PendingAdditions);
                var toAddKeys = _PendingAdditions.Keys.ToList();
                // A name both removed and re-added whose new length equals its slot length is
                // rewritten in place, keeping its offset.
                var removalsOfNew = removals.Intersect(toAddKeys).ToList();

                List<Name> ephemerals = new List<Name>();
                foreach(var p in removalsOfNew)
                {
                    if(toAdd[p].Length == _Items[p].Length)
                    {
                        ephemerals.Add(p);
                        // Apply ephemeral update to buffer
                        Array.Copy(toAdd[p], 0, _Buffer, _Items[p].Start, _Items[p].Length);
                    }
                }
                // Those in-place items leave both lists so their slot is neither freed nor
                // reassigned.
                removals = removals.Except(ephemerals).ToList();
                toAddKeys = toAddKeys.Except(ephemerals).ToList();

                // for each removal, add a new slot to the available slots
                foreach (var p in removals)
                {
                    Slot s = _Items[p];
                    // Zeroing freed ranges keeps stale data from being drawn until the slot is
                    // reused.
                    Array.Clear(_Buffer, s.Start, s.Length);

                    _Items.Remove(p);
                    if (!_Free.ContainsKey(s.Length))
                    {
                        _Free.Add(s.Length, new Queue<Slot>());
                    }
                    _Free[s.Length].Enqueue(s);
                }

                // 2) serialize additions from _Free, using _ReserveStart if required
                foreach (var p in toAddKeys)
                {
                    var v = toAdd[p];
                    int stride = v.Length;
                
                    if (_Free.ContainsKey(stride) && _Free[stride].Count > 0)
                    {
                        var s = _Free[stride].Dequeue();
                        Array.Copy(v, 0, _Buffer, s.Start, stride);
                        _Items.Add(p, s);
                        continue;
                    }
                    else
                    {
                        // Strict less-than, so the last float of the buffer is never used by an
                        // append.
                        if(_ReserveStart + stride < _Buffer.Length)
                        {
                            Array.Copy(v, 0, _Buffer, _ReserveStart, stride);
                            _Items.Add(p, new Slot(_ReserveStart, stride));
                            _ReserveStart += stride;
                        }
                        else
                        {
                            // Buffer is full and must be reallocated
                            // no free slots were large enough to reuse, and the reserve is full. resize the buffer and so start over                            
                            ReserializeAll(toAdd);
                                                        
                            // serialize entire buffer and return it
                            buffer = _Buffer;
                            return true;
                        }
                    }
                    
                }
            
                _PendingAdditions.Clear();
                _PendingRemovals.Clear();

                // return the buffer, with or without changes
                buffer = _Buffer;

                // False even after in-place changes, meaning the array object is the same and only
                // its contents may differ; true means a new array.
                return false;
            }            
        }

        private void ReserializeAll(Dictionary<Name, float[]> flattened = null)
        {
            Shorthand.Start("ReserializeAll");
            // serialize entire buffer and return it
            if (flattened == null)
            {
                flattened = Flatten(_PendingAdditions);
            }
            // Copied so adding surviving items does not modify the caller's dictionary.
            var newCopy = new Dictionary<Name, float[]>(flattened);
            var r = new HashSet<Name>(_PendingRemovals);
            
            // Any pending removals that haven't been removed are copied over
            foreach (var p in _Items)
            {
                // Skips removed names and names with new data, so each name appears once in the
                // rebuilt buffer.
                if(!r.Contains(p.Key) && !newCopy.ContainsKey(p.Key)) // If it's not removed and hasn't been  readded
                {
                    float[] f = new float[p.Value.Length];
                    Array.Copy(_Buffer, p.Value.Start, f, 0, p.Value.Length);
                    newCopy.Add(p.Key, f);
                }
            }
            _Items.Clear();
            int count = newCopy.Values.Sum(i => i.Length);
            int reserveLength = GetReserveLength(count);
            // With a zero reserve the buffer has no free room, so any later addition that finds no
            // free slot of its length triggers another full rebuild.
            _Buffer = new float[count + reserveLength];
            _ReserveStart = count;
            // Old slot offsets mean nothing after compaction, so the free bank is discarded.
            _Free.Clear();

            int cursor = 0;
            foreach (var p in newCopy)
            {
                int length = p.Value.Length;
                _Items.Add(p.Key, new Slot(cursor, length));
                Array.Copy(p.Value, 0, _Buffer, cursor, length);
                cursor += length;
            }
            _PendingAdditions.Clear();
            _PendingRemovals.Clear();
            Shorthand.Stop("ReserializeAll");
        }

        /// <summary>
        /// Constant reserve, but reevaluate every time buffer is reserializedd.
        /// </summary>
        /// <param name="arrayLength"></param>
        /// <returns></returns>
        private int GetReserveLength(int arrayLength)
        {
            // Always zero, so every rebuild produces a buffer exactly as long as its items.
            return 0;
        }
    }
}
