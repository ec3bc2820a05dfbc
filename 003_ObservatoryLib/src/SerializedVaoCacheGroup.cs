namespace ObservatoryLib
{
    using System;
    using System.Linq;

    /// <summary>
    /// A simple, very basic VAO manager.
    /// </summary>
    public class SerializedVaoCacheGroup<T> : IVaoCacheGroup<T> where T : IVaoSerializer
    {
        /// <summary>
        /// Given to each cache made here, for items whose serializer brings no conditions of its
        /// own; a world layer other than 0 turns it off, so its items draw in layer order, and
        /// RenderAll then draws them in reverse.
        /// </summary>
        public bool DepthTest = true;
        private object _Baton = new object();
        private System.Collections.Generic.Dictionary<Name, SerializedVaoCache<T>> _Items;
        /// <summary>
        /// Tree of owner names leading to resource ids; used to find and release every item an
        /// owner holds.
        /// </summary>
        private NTree<Name> _Owners;

        public int NumberOfItems
        {
            get
            {
                lock (_Baton)
                {
                    return _Items.Count;
                }
            }
        }

        public SerializedVaoCacheGroup()
        {
            _Items = new System.Collections.Generic.Dictionary<Name, SerializedVaoCache<T>>();
            _Owners = new NTree<Name>();
        }



        /// <summary>
        /// Adds or updates the object with the given id.
        /// </summary>
        /// <param name="item">Reference to the object to add or update to the group.</param>
        public void AddOrUpdateItem(Guid ownerId, T item)
        {
            lock (_Baton)
            {
                var nOwnerId = new Name(ownerId);
                // The item's Id is the dictionary key, so a second item with the same Id updates
                // the existing cache instead of adding.
                if (!_Items.ContainsKey(item.Id))
                    _Items.Add(item.Id, new SerializedVaoCache<T>(item) { DepthTest = DepthTest });
                else
                    _Items[item.Id].UpdateSource(item);
                // Ownership is recorded on both add and update, so an update under another owner
                // also links the item there.
                _Owners.AddOrUpdate(nOwnerId, item.Id);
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
        /// Inserts a cache built elsewhere, replacing any cache already held under the same source
        /// id.
        /// </summary>
        public void AddOrUpdateExistingItem(Guid ownerId, SerializedVaoCache<T> item)
        {
            lock (_Baton)
            {
                if (!_Items.ContainsKey(item.SourceId))
                    _Items.Add(item.SourceId, item);
                else
                    _Items[item.SourceId] = item;
                _Owners.AddOrUpdate(new Name(ownerId), item.SourceId);
            }
        }

        /// <summary>
        /// Releases the items with the given id.
        /// </summary>
        public void ReleaseItem(Name id)
        {
            lock (_Baton)
            {
                // Unknown ids are ignored, so releasing twice does nothing.
                if (!_Items.ContainsKey(id))
                    return;
                _Items.Remove(id);
                // A later add would take the freed slot and enumerate before older items; a copy
                // keeps the add order that RenderAll draws in.
                _Items = new System.Collections.Generic.Dictionary<Name, SerializedVaoCache<T>>(_Items);
                _Owners.RemoveResource(id);
            }
        }

        /// <summary>
        /// Removes every leaf resource under the owner, then the owner subtree itself.
        /// </summary>
        public void ReleaseItemsByOwner(Guid ownerId)
        {
            lock (_Baton)
            {
                var ownerName = new Name(ownerId);
                if (!_Owners.ContainsOwner(ownerName))
                    return;
                foreach (var resourceId in _Owners.LeavesOnly(ownerName, 0).ToList())
                {
                    // ReleaseItem takes the same lock again; this works because C# monitors are
                    // reentrant.
                    ReleaseItem(resourceId);
                }
                _Owners.RemoveByOwnerRecursive(ownerName);
            }
        }

        /// <summary>
        /// Release everything - clears all VAO.
        /// </summary>
        public void Clear()
        {
            lock (_Baton)
            {
                _Items.Clear();
                _Owners.Clear();
            }
        }

        /// <summary>
        /// Pass through call to render all the items currently being handled by this group.
        /// </summary>
        /// <param name="renderer">The renderer to call the render() method of.</param>
        public void RenderAll(IRenderer renderer)
        {
            lock (_Baton)
            {
                // Each cache takes its own lock and the renderer's lock inside this group's lock.
                // With no depth test the last drawn covers the rest, so the items draw in reverse:
                // the first added (a drawing's points, then its lines) stays on top, as the depth
                // test kept it at equal depth.
                foreach (var cache in DepthTest ? _Items.Values : _Items.Values.Reverse())
                    cache.RenderAll(renderer);
            }
        }

        /// <summary>
        /// Pass through a call to render the given cache item.
        /// </summary>
        /// <param name="renderer">The renderer to be called.</param>
        /// <param name="id">The group id of the item to be rendered.</param>
        public void RenderItem(IRenderer renderer, Name id)
        {
            lock (_Baton)
            {
                // Unlike ReleaseItem, an unknown id here is an error.
                if (!_Items.ContainsKey(id))
                    throw new Exception("Unknown render item");
                _Items[id].RenderAll(renderer);
            }
        }

        public void RenderItemsByOwner(IRenderer renderer, Guid ownerId)
        {
            lock(_Baton)
            {
                var ownerName = new Name(ownerId);
                if (!_Owners.ContainsOwner(ownerName))
                    return;
                foreach (Name resourceId in _Owners.LeavesOnly(ownerName, 0))
                {
                    RenderItem(renderer, resourceId);
                }
            }
        }
        

        /// <summary>
        /// Test if the group contains the given id.
        /// </summary>
        public bool ContainsItem(Name id)
        {
            lock (_Baton)
            {
                return _Items.ContainsKey(id);
            }
        }

        public bool ContainsItemsByOwner(Guid id)
        {
            lock(_Baton)
            {
                return _Owners.ContainsOwner(new Name(id));
            }
        }

        public void FinalizeFrame()
        {
            

        }

        public override string ToString()
        {
            return $"{_Items.Count} Items |" + GetType().Name;
        }

    }
}
