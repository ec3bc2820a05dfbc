using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Data.SqlTypes;

namespace ObservatoryLib
{
    /// <summary>
    /// An IrregularItemSerializer can be flexibly used to represent what's known in fewer purpose-built scenarios as a "Scene Object".
    /// By grouping together VertexArrays for sticks (colors, vertex, visibility), a scene object based handling of dynamic axes and any
    /// number of other high or low level items can actually be preferred to the memory profile and maintenance cost of a SceneObject.
    /// This class does not form any sequences or abstractions involved in actually drawing to the GPU, or interacting with the
    /// context with gets.
    /// </summary>
    public abstract class IrregularItemSerializer : IVaoSerializer
    {
        /// <summary>
        /// Cached zero array of the visibility length, returned instead of the real data while the
        /// whole serializer is hidden.
        /// </summary>
        private float[] _SubThisWhenHiding = new float[0];
        protected IrregularSingleBuffer[] _Buffers;
        private RegularElementBuffer _Elements;
        private int _BaseStrideInFirstArray;
        private readonly PrimType _Prim;
        private readonly VaoType _Vao;


        public Name Id { get; private set; }
        public virtual GlConditions GetConditions(IRenderer renderer) => null;
        /// <summary>
        /// Names are read from the first array only, so all arrays are expected to hold the same
        /// names.
        /// </summary>
        public List<Name> AllNames() => _Buffers[0].ItemNames();
        public PrimType Prim { get => _Prim; }
        public VaoType Vao { get => _Vao; }
        public bool IsVisible { get; private set; }
        protected object _Baton = new object();
        public readonly int NumArrays;
        protected abstract int _VisibilityIndex { get; }
        public static int ReserializeCount = 0;
        public IrregularItemSerializer(Name id, PrimType prim, VaoType vao, int numArrays, int numVertsPerElement, int baseStrideInFirstArray)
        {
            Id = id;
            _Prim = prim;
            _Vao = vao;
            this.NumArrays = numArrays;
            IsVisible = true;
            _Buffers = new IrregularSingleBuffer[NumArrays];
            for (int i = 0; i < NumArrays; i++)
            {
                _Buffers[i] = new IrregularSingleBuffer();
            }
            // A pattern of 0..n-1 with n verts per element means every vertex is used once, in
            // order.
            _Elements = new RegularElementBuffer(Enumerable.Range(0, numVertsPerElement).Select(i => (uint)i).ToList(), (uint)numVertsPerElement);
            _BaseStrideInFirstArray = baseStrideInFirstArray;
        }

        /// <summary>
        /// Attempts to show or hide the entire renderer.
        /// </summary>
        /// <param name="isVisible"></param>
        public void UpdateVisibility(bool isVisible)
        {
            lock (_Baton)
            {
                IsVisible = isVisible;
            }
        }

        /// <summary>
        /// Set the colors of a known item in the scene
        /// </summary>
        /// <param name="name"></param>
        /// <param name="colors"></param>
        /// <param name="colorIndex"></param>
        public void UpdateColors(Name name, GLColor[] colors, int colorIndex = 1)
        {
            lock (_Baton)
            {
                int length = colors.Length;
                // Four floats per colour in RGBA order, so the colour array's item must already be
                // 4 times as long as colors.
                var newColorBuffer = new float[length * 4];
                int cursor = 0;
                for (int i = 0; i < length; i++)
                {
                    var c = colors[i];
                    newColorBuffer[cursor++] = c.R;
                    newColorBuffer[cursor++] = c.G;
                    newColorBuffer[cursor++] = c.B;
                    newColorBuffer[cursor++] = c.A;
                }
                _Buffers[colorIndex].UpdateItem(name, newColorBuffer);
            }
        }

        /// <summary>
        /// Set the visibility of a known, unique item within the renderer.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isVisible"></param>
        public void UpdateVisibility(Name name, bool isVisible)
        {
            lock (_Baton)
            {
                // Setting per-item visibility also unhides the whole serializer.
                IsVisible = true;

                // Zero for an unknown name, in which case UpdateItem receives an empty array.
                int length = _Buffers[_VisibilityIndex].ItemLength(name);
                var newVisibility = new float[length];
                if (isVisible)
                {
                    for (int i = 0; i < length; i++)
                    {
                        newVisibility[i] = 1.0f; // set alpha values to 1 for all visible items.
                    }
                }
                _Buffers[_VisibilityIndex].UpdateItem(name, newVisibility);
            }
        }

        /// <summary>
        /// Set the visibility of a known, unique item within the renderer.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="isVisible"></param>
        public void UpdateVisibility(Name name, bool[] isVisible)
        {
            lock (_Baton)
            {
                IsVisible = true;
                int length = isVisible.Length;
                if (length != _Buffers[_VisibilityIndex].ItemLength(name))
                {
                    throw new Exception("Attempt made to update visibility and an array was supplied that does not match the length of the known item.");
                }
                var newVisibility = new float[length];
                for (int i = 0; i < length; i++)
                {
                    if (isVisible[i])
                    {
                        newVisibility[i] = 1.0f; // set alpha values to 1 for all visible items.
                    }
                }
                _Buffers[_VisibilityIndex].UpdateItem(name, newVisibility);
            }
        }

        /// <summary>
        /// Hides everything
        /// </summary>
        public void Clear()
        {
            lock (_Baton)
            {
                for (int i = 0; i < NumArrays; i++)
                {
                    _Buffers[i].Clear();
                }
            }
        }

        /// <summary>
        /// Hides one item 
        /// </summary>
        /// <param name="name"></param>
        public void Clear(Name name)
        {
            lock (_Baton)
            {
                for (int i = 0; i < NumArrays; i++)
                {
                    _Buffers[i].ReleaseItem(name);
                }
            }
        }

        /// <summary>
        /// Serializes the element indices for the number of items the first array can hold.
        /// </summary>
        /// <returns></returns>
        public uint[] Elements()
        {
            lock (_Baton)
            {
                Shorthand.Start("Elements");
                // Derived from capacity, not the live item count, for example a 120-float buffer
                // at stride 3 with a 2-vertex pattern gives 20 elements.
                int count = _Buffers[0].MaxIndexUpperBound() / _BaseStrideInFirstArray / _Elements.PatternLength;
                var r = _Elements.SerializeForNumItems(count);
                Shorthand.Stop("Elements");
                return r;
            }
        }
        public bool[] OutdatedArrays()
        {
            lock (_Baton)
            {
                Shorthand.Start("OutdatedArrays");
                // Reports every array as outdated on every call.
                var r = Enumerable.Range(0, NumArrays).Select(i => true).ToArray();
                Shorthand.Stop("OutdatedArrays");
                return r;
            }
        }
        
        /// <summary>
        /// This method handles a special case of vertex visibility attribute manipulation to integrate the WPF
        /// isVisible flag.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public float[] GetArray(int index)
        {
            lock (_Baton)
            {
                Shorthand.Start("GetArray");
                Shorthand.Start("SerializeBuffers");
                // Always serializes before the visibility swap, so pending changes are applied
                // even while hidden.
                var r = _Buffers[index].SerializeBuffers(out var r3);
                if (r)
                {
                    ReserializeCount++;
                }
                Shorthand.Stop("SerializeBuffers");
                if (index == _VisibilityIndex && !IsVisible)
                {
                    // The zero array is resized to match, so the hidden upload keeps the real
                    // buffer's length.
                    if(_SubThisWhenHiding.Length != r3.Length)
                    {
                        _SubThisWhenHiding = new float[r3.Length];
                    }
                    r3 = _SubThisWhenHiding;
                }
                Shorthand.Stop("GetArray");
                return r3;
            }
        }

        /// <summary>
        /// Serializers can override this to perform work on disposable. Not currently used/implemented.
        /// </summary>
        public void Forgotten()
        {
            
        }

    }
}
