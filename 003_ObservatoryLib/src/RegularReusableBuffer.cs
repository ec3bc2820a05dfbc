using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Data.SqlTypes;
using System.Xml.Serialization;

namespace ObservatoryLib
{
    /// <summary>
    /// A RegularReusableBuffer is a collection of buffers that get regularly printed to the screen
    /// and is a good use case for poly points, particularly when the maximum number ever rendered is known
    /// or the buffer can be resized when it hits or between a specified maximum.
    /// Each render item gets an index. When a known render item is removed, what was its index is now interpreted to be
    /// completely unimportant, and is available to be reused for the next item added. The buffers are overridden,
    /// but all other values in the index are left unchanged.
    ///
    /// This buffer type might not be preferable for vertex arrays storing geometry because it is not conducive to geometry modification,
    /// where any actual changes to the number of vertices can be subsequently used elsewhere. 
    /// </summary>
    public class RegularReusableBuffer
    {
        public readonly int Count;
        public int[] Strides { get => _Strides; }
        private object _Baton = new object();
        /// <summary>
        /// Slot indices are reused after UnUse, so an item's index is only stable while it stays
        /// added.
        /// </summary>
        private IdGenerator _IdGenerator = new IdGenerator(0);
        /// <summary>
        /// Two-way map between slot index and name, used to find a name's index on release.
        /// </summary>
        private UniqueDictionary<int, Name> _Indices = new UniqueDictionary<int, Name>();
        private Dictionary<Name, float[][]> _Items = new Dictionary<Name, float[][]>();
        private int[] _Strides;
        private float[][] _Buffers;
        private bool[] _BuffersNeedSerialization;

        public static int ReAllocationCount;
        public static int ReUseArrayCount;
        /// <summary>
        /// One stride per array; the first stride decides how many items the buffers hold.
        /// </summary>
        public RegularReusableBuffer(params int[] bufferStrides)
        {
            Count = bufferStrides.Length;
            _Strides = bufferStrides;
            _Buffers = new float[Count][];
            _BuffersNeedSerialization = new bool[Count];
            for (int i = 0; i < Count; i++)
            {
                _Buffers[i] = new float[0];
                _BuffersNeedSerialization[i] = true;
            }
        }

        /// <summary>
        /// O(1)
        /// </summary>
        /// <param name="id"></param>
        /// <param name="arrayInds"></param>
        /// <param name="item"></param>
        public void AddOrUpdateItem(Name id, bool[] arrayInds, float[][] item)
        {
            lock (_Baton)
            {
                if (_Items.ContainsKey(id))
                {
                    UpdateItem(id, item, arrayInds);
                }
                else
                {
                    AddItem(id, item);
                }
            }
        }

        private void AddItem(Name id, float[][] item)
        {
            lock (_Baton)
            {
                // A null entry is only logged, and SerializeSingle later throws on it.
                if (item.Any(i => i == null))
                {
                    OConsole.WriteLine("sdflvjknsdfvjkln");
                }
                int newIndex = _IdGenerator.Next();
                _Indices.Add(newIndex, id);

                float[][] newTemplate = new float[Count][];

                for (int i = 0; i < Count; i++)
                {
                    // Stores the caller's arrays, not copies, so later changes by the caller show
                    // up at the next serialize.
                    newTemplate[i] = item[i];
                    _BuffersNeedSerialization[i] = true;
                }
                _Items.Add(id, newTemplate);
            }
        }

        private void UpdateItem(Name id, float[][] item, bool[] arrayInds)
        {
            lock (_Baton)
            {
                var existing = _Items[id];
                for (int i = 0; i < Count; i++)
                {
                    // Only the flagged arrays are replaced and marked; arrayInds must be at least
                    // Count long.
                    if (arrayInds[i])
                    {
                        if (item[i] == null)
                        {
                            OConsole.WriteLine("sdfvlsdnfvjkln");
                        }

                        existing[i] = item[i];
                        _BuffersNeedSerialization[i] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the free slot for use. Does not clear it.
        /// O(1)
        /// </summary>
        /// <param name="id"></param>
        public void ReleaseItem(Name id)
        {
            lock (_Baton)
            {
                if (_Items.ContainsKey(id))
                {
                    var si = _Indices.Key(id);
                    _Indices.Remove(si);
                    _Items.Remove(id);
                    _IdGenerator.UnUse(si);
                    // Only needed if trying to overwrite the trailing end of Element/NodePair arrays, but not necessary since
                    // any values in the buffers are ignored if an unused index is rendered.
                    for (int i = 0; i < Count; i++)
                    {
                        // Every array is marked because the freed index must be zeroed by the next
                        // full rewrite.
                        _BuffersNeedSerialization[i] = true;
                    }
                }
                // Ignore if id is not present and therefore already released.
            }
        }

        /// <summary>
        /// Release everything
        /// O(n), where n is the number of items stored
        /// </summary>
        public void Clear()
        {
            lock (_Baton)
            {
                _Items.Clear();
                _Indices.Clear();
                _IdGenerator.Clear();
                for (int i = 0; i < Count; i++)
                {
                    _BuffersNeedSerialization[i] = true;
                }
            }
        }

        /// <summary>
        /// O(1)
        /// </summary>
        /// <param name="id"></param>
        public int GetIndexOfItem(Name id)
        {
            lock (_Baton)
            {
                if (!_Indices.ContainsValue(id))
                {
                    throw new Exception("Unknown render item");
                }
                return _Indices.Key(id);
            }
        }

        /// <summary>
        /// O(size of greatest index), or maximum number of verts ever rendered.
        /// </summary>
        /// <returns></returns>
        public float[][] SerializeBuffers(out int maxNum)
        {
            lock (_Baton)
            {
                float[][] result = new float[Count][];

                // If not a single serialization is required, there is no point in doing any more processing.
                if (!_BuffersNeedSerialization.Any())
                {
                    maxNum = -1;
                    return result;
                }


                // Enumerated twice below, so it must be a snapshot that is stable across both
                // passes.
                IEnumerable<KeyValuePair<int, Name>> pairs = _Indices.CopyFreeEnumerator();
                maxNum = 0;
                int offset = 0;
                foreach (var p in pairs)
                {
                    offset = 1;
                    if (p.Key > maxNum)
                    {
                        maxNum = p.Key;
                    };
                }
                // Turns the largest index into a count, for example indices 0,2,5 give 6; with no
                // items it stays 0.
                maxNum = maxNum + offset;

                // A sequence is only guranteed if no elements have been removed, so use the last length since we
                // aren't going to start using new indicies until all the old vacancies are faille, and to headstop 
                // modulus disasters (the 1 is accumulates from the maxNum being an index).


                if (OrdinalBufferLength() < maxNum)
                {
                    for (int i = 0; i < Count; i++)
                    {
                        // Allocates twice the needed room so growth does not reallocate on every
                        // new item; for example 6 items at stride 3 give 36 floats.
                        _Buffers[i] = new float[maxNum * _Strides[i] * 2]; // x2 avg reallocation and resizings
                    }
                    ReAllocationCount++;
                }
                else
                {
                    for (int i = 0; i < Count; i++)
                    {
                        // Reused buffers are zeroed so released indices draw nothing.
                        Array.Clear(_Buffers[i], 0, _Buffers[i].Length);
                    }
                    ReUseArrayCount++;
                }

                foreach (var p in pairs)
                {
                    var item = _Items[p.Value];
                    SerializeSingle(p.Key, item);
                }

                // Determine which buffers need to be serialized before they can be drawn
                for (int i = 0; i < Count; i++)
                {
                    if (_BuffersNeedSerialization[i])
                    {
                        // Null means the array is unchanged since the last call and need not be
                        // uploaded.
                        result[i] = _Buffers[i];
                    }
                    else
                    {
                        result[i] = null;
                    }
                    _BuffersNeedSerialization[i] = false;
                }
                return result;
            }
        }
        private int OrdinalBufferLength()
        {
            // Capacity in items is measured by the first array alone; all arrays are allocated
            // from the same count.
            return _Buffers[0].Length / _Strides[0];
        }

        /// <summary>
        /// O(Size of item being rendered multiplied by the number of arrays in the VAO)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        private void SerializeSingle(int index, float[][] item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (_BuffersNeedSerialization[i])
                {
                    int elementStartIndex = index * _Strides[i];

                    // The bound check allows one float fewer than the stride; a longer item array
                    // makes Array.Copy throw instead.
                    if (_Buffers[i].Length < elementStartIndex + _Strides[i] - 1)
                    {
                        throw new Exception();
                    }

                    Array.Copy(item[i], 0, _Buffers[i], elementStartIndex, item[i].Length);
                }
            }
        }


    }    
}
