/*
 * Draws WorldImageSerializer items grouped by their Source texture. The add, release and clear
 * hooks keep _ItemsByTexture in step with the base's item set. _IndicesByTexture caches each
 * texture's buffer indices; every hook empties it and RenderAllItems rebuilds it when needed.
 * After each full draw, texture ids drawn last time but not this time are deleted through the
 * renderer.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class SharedWorldImageSerializer : SharedItemSerializer<WorldImageSerializer>
    {
        public readonly Name Name = ObservatoryLib.Name.NewName();
        /// <summary>
        /// Maps each source texture to the items that use it; a texture key is dropped as soon as
        /// its last item leaves.
        /// </summary>
        private Dictionary<IRenderTexture, Dictionary<Name, WorldImageSerializer>> _ItemsByTexture =
            new Dictionary<IRenderTexture, Dictionary<Name, WorldImageSerializer>>();
        private Dictionary<IRenderTexture, List<int>> _IndicesByTexture = 
            new Dictionary<IRenderTexture, List<int>>();

        private HashSet<ObsTextureId> _LastIds = new HashSet<ObsTextureId>();

        public SharedWorldImageSerializer():base(
            new List<uint> { 0, 1, 2, 0, 2, 3 },
            4,
            12, 8, 12, 4, 16)
        {
        }


        protected override void OnAddedOrUpdatedItem(WorldImageSerializer item)
        {
            base.OnAddedOrUpdatedItem(item);
            // Any change can alter which indices belong to which texture, so the whole cache is
            // dropped.
            _IndicesByTexture.Clear();
            foreach (var t in _ItemsByTexture.Keys.ToArray())
            {
                // The Count check runs only when the item was actually removed from that texture,
                // so other keys are left untouched.
                if (!t.Equals(item.Source) && _ItemsByTexture[t].Remove(item.Id) && _ItemsByTexture[t].Count == 0)
                {
                    _ItemsByTexture.Remove(t);
                }
            }
            if (!_ItemsByTexture.ContainsKey(item.Source))
            {
                _ItemsByTexture.Add(item.Source, new Dictionary<Name, WorldImageSerializer>());
            }
            // If an updated item switches Source, its old entry is removed from the previous
            // texture key above.
            _ItemsByTexture[item.Source][item.Id] = item;
        }

        protected override void OnClearedAllItems()
        {
            base.OnClearedAllItems();
            _IndicesByTexture.Clear();
            _ItemsByTexture.Clear();
        }

        protected override void OnReleasedItem(WorldImageSerializer item)
        {
            base.OnReleasedItem(item);
            _IndicesByTexture.Clear();
            // The item is looked up under the Source it has at release time.
            if (_ItemsByTexture.ContainsKey(item.Source))
            {
                _ItemsByTexture[item.Source].Remove(item.Id);
                if (_ItemsByTexture[item.Source].Count == 0)
                {
                    _ItemsByTexture.Remove(item.Source);
                }
            }
        }

        protected override void RenderAllItems(IRenderer renderer)
        {
            lock (renderer.GlobalLock)
            {
                lock (_Baton)
                {
                    var ids = new HashSet<ObsTextureId>();
                    // Indices for a texture are collected only when the cache lacks them, so
                    // frames without changes reuse the stored lists.
                    foreach (var t in _ItemsByTexture.Keys)
                    {
                        ids.Add(t.TextureId);
                        if (!_IndicesByTexture.ContainsKey(t))
                        {
                            var inds = new List<int>();
                            foreach (var item in _ItemsByTexture[t].Values)
                            {
                                inds.Add(GetIndexOfItem(item.Id));
                            }
                            _IndicesByTexture.Add(t, inds);
                        }
                        t.RenderAt(_Vao, renderer, _IndicesByTexture[t]);
                    }
                    // Example: texture ids {A, B} drawn last time and only {B} now means A is
                    // deleted. Null ids are skipped.
                    foreach (var item in _LastIds.Except(ids).ToArray())
                    {
                        if (item != null)
                        {
                            renderer.DeleteTexture(item);
                        }
                    }
                    _LastIds = ids;
                }
            }
        }

        protected override void RenderSingleItem(Name id, IRenderer renderer)
        {
            lock (renderer.GlobalLock)
            {
                lock (_Baton)
                {
                    // Draws one item through its Source at its buffer index; _LastIds is not
                    // updated here.
                    _Items[id].Source.RenderAt(_Vao, renderer, GetIndexOfItem(id));
                }
            }
        }
    }
}
