using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Data.SqlTypes;
using System.Xml.Serialization;

namespace ObservatoryLib
{
    /// <summary>
    /// The element array specifying how vertices are to be joined in a typical VAO has a very regular pattern, and changes very infrequently.
    /// Stand-alone sticks, window axes, and points all have a unique element pattern, and simply track the number of items in an arbitrary buffer to determine when
    /// to add more elements.
    /// </summary>
    public class RegularElementBuffer
    {
        /// <summary>
        /// The length of Elements
        /// </summary>
        public int Length { get=>_Elements.Length; }
        /// <summary>
        /// The number of elements count (not bytes) that make up the pattern.
        /// Not to be confused with the buffer length required for all known items.
        /// </summary>
        public int PatternLength { get=>_ElementPattern.Count; }
        private object _Baton = new object();
        /// <summary>
        /// Indices of one item's pattern relative to that item's first vertex.
        /// </summary>
        private List<uint> _ElementPattern;
        private uint[] _Elements = new uint[0];
        /// <summary>
        /// Offset between consecutive items, for example a pattern {0,1} with 2 verts per item and
        /// count 3 gives 0,1,2,3,4,5.
        /// </summary>
        private uint _NumVerts;

        public RegularElementBuffer(List<uint> elementPattern, uint numVerts)
        {
            _ElementPattern = elementPattern;
            _NumVerts = numVerts;            
        }

        /// <summary>
        /// Elements only need to be updated when the number of rendered items has increased.
        /// This method produces an elements list for a pre-established render pattern that should be stored as its own buffer and
        /// is evaluted by the renderer only when a fresh buffer serialization is known to be necessary.
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public uint[] SerializeForNumItems(int count)
        {
            lock (_Baton)
            {
                int length = count * _ElementPattern.Count;
                // Reused only when the total length is unchanged, so changing the vert count alone
                // is not detected.
                if (_Elements.Length == length)
                {
                    return _Elements;
                }
                else
                {
                    _Elements = new uint[length];

                    for (uint i = 0; i < (uint)count; i++)
                    {
                        uint currOffset = _NumVerts * i;
                        for (uint j = 0; j < (uint)(_ElementPattern.Count); j++)
                        {
                            // uint arithmetic wraps without error if count times _NumVerts passes
                            // uint.MaxValue.
                            _Elements[(uint)(_ElementPattern.Count) * i + j] = _ElementPattern[(int)j] + currOffset;
                        }
                    }

                    return _Elements;
                }
            }
        }

        /// <summary>
        /// When a VAO is no longer needed and still exists to be used again soon, this method clears it of any
        /// records of having previously serialized.
        /// </summary>
        public void Clear()
        {
            lock(_Baton)
            {
                // An empty array rather than null, so the length check in SerializeForNumItems
                // rebuilds on the next call unless the count is zero.
                _Elements = new uint[0];
            }
        }
        
    }
}
