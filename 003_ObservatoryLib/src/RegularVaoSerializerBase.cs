using System.Linq;
using System.Runtime.CompilerServices;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// Shared base for serializers that keep one float array per attribute. A null slot in
    /// _AllArrays means it needs rebuilding and re-uploading.
    /// </summary>
    public abstract class RegularVaoSerializerBase : IVaoSerializer
    {
        private readonly Name _Id;

        // This is now, effectively, the entire API that a renderer will be using.
        protected int _NumArrays = 0;
        protected float[][] _AllArrays;
        protected uint[] _ElementPattern;
        /// <summary>
        /// The same all-true array is returned on every full refresh, so callers must not modify
        /// it.
        /// </summary>
        protected readonly bool[] _AllArrayIndices; // We don't want the file that defines a 'hallway' to be copying this everywhere, and certainly not needing to instiantiate it mid-render
        protected bool[] _RefreshedArrays;

        #region ~ P ~ V
        public Name Id { get { return _Id; } }
        #endregion ~
        
        #region IDrawableVaoSerializer Implementation
        public abstract uint[] Elements();
        public abstract bool[] RefreshedArrays();
        public abstract float[] GetArray(int index);

        public abstract PrimType Prim { get; }
        public abstract VaoType Vao { get; }
        #endregion IDrawableVaoSerializer Implementation

        public GlConditions GetConditions(IRenderer renderer)
        {
            return null;
        }

        // Note: Only for things that only need them at a certain point.  If the things issuing the draw commands are straight from mine, then we don't need this ...
        // Special fields
        protected object _Baton = new object();
        // Assume out of die as soon as made (really only for the first time this happens)
        bool _AllOutdated = true;

        #region Private Init
        public RegularVaoSerializerBase(Name id, int numArrays, uint[] elementPattern)
        {
            _NumArrays = numArrays;
            _AllArrays = new float[numArrays][];
            _ElementPattern = elementPattern;
            _Id = id;
            _AllArrayIndices = Enumerable.Range(0, _NumArrays).Select(i => true).ToArray();
            _RefreshedArrays = new bool[_NumArrays];
        }
        #endregion

        /// <summary>
        /// The first call, and the first call after Forgotten, reports every array as outdated.
        /// Later calls report only the null slots.
        /// </summary>
        public bool[] OutdatedArrays()
        {
            lock (_Baton)
            {
                if (_AllOutdated)
                {
                    _AllOutdated = false;
                    return _AllArrayIndices;
                }
                else
                {
                    return RefreshedArrays();
                }
            }
        }

        /// <summary>
        /// Call this when the renderer drops its copy, so the next OutdatedArrays call asks for
        /// everything to be re-sent.
        /// </summary>
        public void Forgotten()
        {
            lock (_Baton)
            {
                _AllOutdated = true;
            }
        }
    }
}
