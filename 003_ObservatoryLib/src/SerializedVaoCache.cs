namespace ObservatoryLib
{
    using System;
    using ObservatoryLib.Extensions;
    using System.Linq;

    /// <summary>
    /// A VAO cache that obtains its data from an IVaoSerializer.
    /// </summary>
    /// <typeparam name="T">The type of IVaoSerializer to serialize.</typeparam>
    public class SerializedVaoCache<T> where T : IVaoSerializer
    {
        /// <summary>
        /// The id is read from the current source, so it follows whatever item the constructor
        /// stored.
        /// </summary>
        public Name SourceId => _Source.Id;
        protected object _Baton = new object();
        private T _Source;
        private PrimType _Type => _Source.Prim;
        private VaoType _VaoType => _Source.Vao;
        private IRenderer _LastRenderer;
        private Vao _Vao;
        private GlConditions _Conditions;
        public bool DepthTest = true;
        private VaoRenderInstructions _Instructions;
        /// <summary>
        /// Starts true so the first RenderAll always uploads; UpdateSource sets it again so the
        /// next render re-uploads.
        /// </summary>
        protected bool _OutOfDate = true;

        /// <summary>
        /// Index array handed to the GPU with Values; replaced wholesale on each UpdateSource.
        /// </summary>
        public uint[] Elements { get; private set; }

        /// <summary>
        /// Holds one slot per source array; arrays not reported as outdated keep their previous
        /// data, so Values[k] is source array k.
        /// </summary>
        public float[][] Values { get; private set; }

        public SerializedVaoCache(T item)
        {
            _Source = item;
            UpdateSource(item);
        }
        /// <summary>
        /// Update this cache if the data in the source IVaoSerializer has changed.
        /// </summary>
        /// <param name="item">The object to query for new data.</param>
        public void UpdateSource(T item)
        {
            lock (_Baton)
            {
                // First update the float arrays if any is out of date...
                // Only query those that are needed
                bool[] outdated = item.OutdatedArrays();
                // Query the source for the necessary data and update
                float[][] previous = Values;
                Values = new float[outdated.Length][];
                for (int i = 0; i < outdated.Length; i++)
                {
                    if (outdated[i])
                    {
                        Values[i] = item.GetArray(i);
                    }
                    else if (previous != null && i < previous.Length)
                    {
                        Values[i] = previous[i];
                    }
                }

                // Now the elements
                Elements = item.Elements();

                // Marked stale even when no array changed, because Elements is always replaced.
                _OutOfDate = true;
            }
        }

        /// <summary>
        /// Render this cache.
        /// </summary>
        /// <param name="renderer">The renderer in which to render.</param>
        public void RenderAll(IRenderer renderer)
        {
            lock (_Baton)
            {
                // The renderer's global lock is taken inside this cache's lock; other code taking
                // both must use the same order to avoid deadlock.
                lock (renderer.GlobalLock)
                {
                    // If this is the first render, initialize the cache.
                    if (_LastRenderer == null)
                        Init(renderer);
                    // Otherwise ensure that the renderer is the same as last time
                    else
                    {
                        // The VAO was created by the first renderer, so it cannot be drawn through
                        // another one.
                        if (renderer != _LastRenderer)
                            throw new Exception("Renderer changed!");
                    }
                    // If the backing source has been updated since the last
                    // upload to the GPU, redo the upload.
                    if (_OutOfDate)
                    {
                        UploadBuffersToGPU(renderer);
                    }
                    // Now that the cache is initialized and up-to-date,
                    // issue the render commands to the renderer.
                    RenderAllItems(_Type, renderer);
                }
            }
        }

        #region Private

        /// <summary>
        /// Binds this cache to one renderer for its lifetime and creates the VAO from the source's
        /// VAO type.
        /// </summary>
        private void Init(IRenderer renderer)
        {
            lock (_Baton)
            {
                _LastRenderer = renderer;
                _Vao = renderer.CreateVao(_VaoType);
            }
        }

        private void UploadBuffersToGPU(IRenderer renderer)
        {
            lock (_Baton)
            {
                renderer.BufferVao(_Vao, Values, Elements);
                _OutOfDate = false;
            }
        }

        private void RenderAllItems(PrimType type, IRenderer renderer)
        {
            lock (_Baton)
            {
                // Conditions and instructions are built once on the first render and reused
                // afterwards, so later changes in the source's conditions are not picked up.
                if (_Conditions == null)
                {
                    GlConditions conditions = _Source.GetConditions(renderer);
                    // With no conditions from the source, falls back to the group's depth test and
                    // blending on, with the renderer's color map texture in slot 0.
                    if (conditions == null)
                        conditions = new GlConditions(
                            depthTest: DepthTest,
                            transparency: true,
                            textures: renderer.ColorMapTextureId
                            );
                    _Conditions = conditions;

                    _Instructions = new VaoRenderInstructions(type);
                }

                renderer.RenderVao(
                    _Vao,
                    _Conditions,
                    _Instructions
                    );
            }
        }

        #endregion

        public override string ToString()
        {
            // Throws if Values or Elements is null, since both are read without a check.
            return $"{_Type.ToString()}|" +
                $"{Values.Select(i => i.Length).ToEnumeratedString(",")} verts | " +
                $"{Elements.Length} elems | " +
                $"{GetType().Name}"
                ;
        }
    }
}
