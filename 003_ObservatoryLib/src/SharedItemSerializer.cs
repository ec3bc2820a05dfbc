/*
 * Keeps a set of items keyed by id, each filed under an owner guid in a tree, and packs their
 * float arrays into shared reusable buffers so they can all be drawn from one vertex array object.
 * Every change runs under the _Baton lock and marks the data out of date. FinalizeFrame then
 * serializes the buffers once and rebuilds the element indices only when the item count has
 * changed, and the next render call uploads that result. The first render that reaches Init
 * creates the vertex array object from the first stored item and binds to that renderer.
 * Subclasses draw all items or one item and can react to add, release and clear through the
 * virtual hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Packs items of one kind into a single shared vertex array object,
    /// tracks the owner of each item and renders the items together
    /// or one at a time. Thread-safe; bound to the first renderer used.
    /// </summary>
    public abstract class SharedItemSerializer<T> : IVaoCacheGroup<T> where T : IVaoSerializer
    {
        /// <summary>
        /// Null until the first render reaches Init; from then on every render must pass this same
        /// renderer.
        /// </summary>
        private IRenderer _LastRenderer;
        protected Vao _Vao;
        private RegularReusableBuffer _Buffers;
        private RegularElementBuffer _Elements;
        /// <summary>
        /// Scratch array reused by each AddOrUpdateItem, with one slot per buffer stride: the
        /// item's array where that array is flagged outdated, null elsewhere.
        /// </summary>
        private float[][] _ItemArrayPointers;
        private float[][] _Serialized;
        private uint[] _AllElements;

        /// <summary>
        /// Guards items, owners, buffers and the two state flags; subclasses share it through its
        /// protected access.
        /// </summary>
        protected object _Baton = new object();
        protected Dictionary<Name, T> _Items = new Dictionary<Name, T>();
        private NTree<Name> _Owners = new NTree<Name>();
        /// <summary>
        /// Set by every change and cleared when FinalizeFrame serializes it, so the buffers are
        /// serialized at most once per change batch.
        /// </summary>
        private bool _OutOfDate = true;
        /// <summary>
        /// Set when FinalizeFrame serializes and cleared by the upload of what it serialized.
        /// </summary>
        private bool _NotUploaded = true;


        /// <summary>
        /// Item count the current _AllElements was built for; -1 means none has been built, so the
        /// first non-negative count always builds one.
        /// </summary>
        private int _LastMaxIndex = -1;

        /// <summary>
        /// The number of bufferStrides sets how many arrays each item has; an item's OutdatedArrays
        /// flags index _ItemArrayPointers, so more flags than strides would throw
        /// IndexOutOfRangeException.
        /// </summary>
        public SharedItemSerializer(List<uint> elementPattern, uint numVertsPerItem, params int[] bufferStrides)
        {
            _Elements = new RegularElementBuffer(elementPattern, numVertsPerItem);
            _Buffers = new RegularReusableBuffer(bufferStrides);
            _ItemArrayPointers = new float[bufferStrides.Length][];
        }

        public void AddOrUpdateItem(Guid ownerId, T item)
        {
            lock (_Baton)
            {
                var id = item.Id;
                // Only arrays flagged outdated are fetched from the item; the flags travel with
                // the pointers to _Buffers.
                var inv = item.OutdatedArrays();
                for (int i = 0; i < inv.Length; i++)
                {
                    if (inv[i])
                    {
                        _ItemArrayPointers[i] = item.GetArray(i);
                    }
                    else
                    {
                        _ItemArrayPointers[i] = null;
                    }
                }
                if (_Items.ContainsKey(id))
                {
                    _Items[id] = item;
                }
                else
                {
                    _Items.Add(id, item);
                }
                _Buffers.AddOrUpdateItem(id, inv, _ItemArrayPointers);
                _Owners.AddOrUpdate(new Name(ownerId), id);
                OnAddedOrUpdatedItem(item);
                // Nothing is serialized here; renders keep drawing the last uploaded data until
                // FinalizeFrame runs and a render uploads again.
                _OutOfDate = true;
            }
        }

        protected abstract void RenderAllItems(IRenderer renderer);

        protected abstract void RenderSingleItem(Name id, IRenderer renderer);

        public int NumberOfItems
        {
            get { return _Items.Count; }
        }

        protected int NumberOfElements
        {
            get { return _Elements.Length; }
        }

        protected virtual void OnClearedAllItems() { }
        protected virtual void OnReleasedItem(T item) { }

        protected virtual void OnAddedOrUpdatedItem(T item) { }


        /// <summary>
        /// An unknown id returns silently; a known item gets Forgotten before its buffer slot,
        /// dictionary entry and owner link are removed, and the hook runs last.
        /// </summary>
        public void ReleaseItem(Name id)
        {
            lock (_Baton)
            {
                if (!_Items.ContainsKey(id))
                {
                    return;
                }

                var item = _Items[id];
                item.Forgotten();

                _Buffers.ReleaseItem(id);
                _Items.Remove(id);
                _Owners.RemoveResource(id);

                OnReleasedItem(item);

                _OutOfDate = true;
            }
        }

        public void ReleaseItemsByOwner(Guid ownerId)
        {
            lock (_Baton)
            {
                var owner = new Name(ownerId);
                if (!_Owners.ContainsOwner(owner))
                {
                    return;
                }
                // The id list is copied before it is walked, as ReleaseItem also removes each id
                // from the owner tree.
                foreach (var id in _Owners.LeavesOnly(owner, 0).ToList())
                {
                    ReleaseItem(id);
                }
                // With its leaf items released, the owner node itself is then removed recursively.
                _Owners.RemoveByOwnerRecursive(owner);
            }
        }

        public void SwitchOwners(Guid oldOwner, Guid newOwner)
        {
            lock (_Baton)
            {
                _Owners.SwitchOwners(new Name(oldOwner), new Name(newOwner));
            }
        }

        /// <summary>
        /// The renderer binding and the vertex array object are kept, so later renders must still
        /// use the first renderer.
        /// </summary>
        public void Clear()
        {
            lock (_Baton)
            {
                foreach (var item in _Items.Values)
                {
                    item.Forgotten();
                }
                _Buffers.Clear();
                _Items.Clear();
                _Owners.Clear();
                OnClearedAllItems();
                _OutOfDate = true;
            }
        }

        public void RenderAll(IRenderer renderer)
        {
            lock (renderer.GlobalLock)
            {
                lock (_Baton)
                {
                    // Returning on an empty set keeps Init from running, since Init reads the
                    // first item and First throws InvalidOperationException on an empty
                    // dictionary.
                    if (_Items.Count == 0)
                    {
                        return;
                    }
                    if (_LastRenderer == null)
                    {
                        Init(renderer);
                    }
                    else
                    {
                        if (renderer != _LastRenderer)
                        {
                            throw new Exception("Renderer changed!");
                        }
                    }
                    // Upload happens only once per FinalizeFrame result, however many render calls
                    // follow it.
                    if (_NotUploaded)
                    {
                        UploadBuffersToGPU(renderer);
                    }
                    RenderAllItems(renderer);
                }
            }
        }

        public void RenderItem(IRenderer renderer, Name id)
        {
            // _Baton is taken after the renderer's global lock, in the order RenderAll keeps;
            // callers such as RenderItemsByOwner already hold it, and the lock is reentrant.
            lock (renderer.GlobalLock)
            lock (_Baton)
            {
                // On the first call Init runs in place of the unknown-id check.
                if (_LastRenderer == null)
                {
                    Init(renderer);
                }
                else
                {
                    if (renderer != _LastRenderer)
                    {
                        throw new Exception("Renderer changed!");
                    }
                    if (!_Items.ContainsKey(id))
                    {
                        throw new Exception("Cannot render unknown image.");
                    }
                }
                if (_NotUploaded)
                {
                    UploadBuffersToGPU(renderer);
                }
                RenderSingleItem(id, renderer);
            }
        }

        public void RenderItemsByOwner(IRenderer renderer, Guid ownerId)
        {
            lock (renderer.GlobalLock)
            {
                lock (_Baton)
                {
                    var owner = new Name(ownerId);
                    if (!_Owners.ContainsOwner(owner))
                    {
                        return;
                    }
                    // The leaf list is walked directly, as RenderItem only reads the owner tree.
                    foreach (var id in _Owners.LeavesOnly(owner, 0))
                    {
                        RenderItem(renderer, id);
                    }
                }
            }
        }

        public bool ContainsItem(Name id)
        {
            lock (_Baton)
            {
                return _Items.ContainsKey(id);
            }
        }

        public bool ContainsItemsByOwner(Guid id)
        {
            lock (_Baton)
            {
                return _Owners.ContainsOwner(new Name(id));
            }
        }

        /// <summary>
        /// Example: after three items are added, numItems is 3 and _LastMaxIndex is -1, so element
        /// indices are built for 3; if a later change leaves the count at 3, only vertex data is
        /// reserialized and the indices are reused. A negative count skips the element rebuild.
        /// </summary>
        public void FinalizeFrame()
        {
            lock (_Baton)
            {
                if (!_OutOfDate)
                {
                    return;
                }
                _Serialized = _Buffers.SerializeBuffers(out var numItems);
                _OutOfDate = false;
                // Set before the early return below, so new vertex data is uploaded even when the
                // element buffer is unchanged.
                _NotUploaded = true;
                if (numItems < 0 || numItems == _LastMaxIndex)
                {
                    return;
                }
                _AllElements = _Elements.SerializeForNumItems(numItems);
                _LastMaxIndex = numItems;
            }
        }

        private void Init(IRenderer renderer)
        {
            lock (_Baton)
            {
                _LastRenderer = renderer;
                // The shared vertex array object takes its layout from whichever item the
                // dictionary enumerates first.
                _Vao = renderer.CreateVao(_Items.First().Value.Vao);
            }
        }

        private void UploadBuffersToGPU(IRenderer renderer)
        {
            lock (_Baton)
            {
                renderer.BufferVao(_Vao, _Serialized, _AllElements);
                _NotUploaded = false;
            }
        }

        /// <summary>
        /// Returns the item's slot position in the shared buffers, which subclasses can use to
        /// locate its elements when drawing one item.
        /// </summary>
        protected int GetIndexOfItem(Name id)
        {
            lock (_Baton)
            {
                return _Buffers.GetIndexOfItem(id);
            }
        }


        /// <summary>
        /// With four items this gives "4 Items |" followed by the runtime type's name, that is the
        /// subclass rather than the base type.
        /// </summary>
        public override string ToString()
        {
            return _Items.Count.ToString() + " Items |" + GetType().Name;
        }
    }
}
