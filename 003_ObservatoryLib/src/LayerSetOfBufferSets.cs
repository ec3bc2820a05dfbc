/*
 * Keeps buffer sets of type T keyed by an integer layer, plus a map from each item's Name to the
 * layer it was placed in. This lets calls go either to one layer or out to every layer. Subclasses
 * place an item by calling PrepareLayersForItem, which creates the layer through GetDefaultItem
 * when it is absent and moves the item's record. They then add the item to _Layers[layer]. Every
 * member locks _Baton, and subclasses lock it too around nested calls; this works because C# locks
 * are re-entrant on one thread.
 */
namespace ObservatoryLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class LayerSetOfBufferSets<T> : IVaoCacheGroup, IRenderAll where T : IVaoCacheGroup
    {
        /// <summary>
        /// Shared with subclasses so their add operations and the layer bookkeeping here run under
        /// one lock.
        /// </summary>
        protected object _Baton = new object();
        protected Dictionary<int, T> _Layers;
        /// <summary>
        /// Maps an item Name to its layer key; entries are only added by PrepareLayersForItem,
        /// removed one at a time by ReleaseItem, and emptied by Clear.
        /// </summary>
        private Dictionary<Name, int> _ItemLayers;

        protected LayerSetOfBufferSets()
        {
            _ItemLayers = new Dictionary<Name, int>();
            _Layers = new Dictionary<int, T>();
        }

        /// <summary>
        /// Factory called the first time a layer key is used; subclasses build the per-layer buffer
        /// set here.
        /// </summary>
        protected abstract T GetDefaultItem(int item);
        protected T GetOrMakeLayer(int layer)
        {
            lock (_Baton)
            {
                if (!_Layers.ContainsKey(layer))
                    _Layers.Add(layer, GetDefaultItem(layer));
                return _Layers[layer];
            }
        }

        public void ReleaseItem(Name id)
        {
            lock(_Baton)
            {
                // The dictionary indexer throws KeyNotFoundException for a Name never placed
                // through PrepareLayersForItem.
                var layer = _ItemLayers[id];
                _ItemLayers.Remove(id);
                _Layers[layer].ReleaseItem(id);
            }
        }

        public void ReleaseItemsByOwner(Guid id)
        {
            lock(_Baton)
            {
                foreach (var i in _Layers.Values)
                    i.ReleaseItemsByOwner(id);
            }
        }

        public void Clear()
        {
            lock (_Baton)
            {
                // Layer objects stay in _Layers after this; only their contents are cleared.
                _ItemLayers.Clear();
                foreach (var layer in _Layers.Values)
                    layer.Clear();
            }
        }

        public void RenderAll(IRenderer renderer)
        {
            lock (_Baton)
            {
                // Depth testing is switched off before any layer draws, so layers stack by key
                // order rather than by depth.
                renderer.ToggleDepthTest(false);
                // Keys sort ascending, so layers 5, -2 and 0 render as -2, 0, 5 whatever their
                // insertion order.
                var orderedLayers = _Layers.OrderBy(i => i.Key);
                foreach(var pair in orderedLayers)
                    pair.Value.RenderAll(renderer);
            }
        }

        public void RenderItem(IRenderer renderer, Name id)
        {
            lock (_Baton)
            {
                foreach (var layer in _Layers.Values)
                    if (layer.ContainsItem(id))
                        layer.RenderItem(renderer, id);
            }
        }

        public void RenderItemsByOwner(IRenderer renderer, Guid id)
        {
            lock (_Baton)
            {
                foreach (var layer in _Layers.Values)
                    layer.RenderItemsByOwner(renderer, id);
            }
        }

        protected void PrepareLayersForItem(Name id, int layer)
        {
            lock (_Baton)
            {
                int check;
                // If the item is already recorded in another layer, it is released there first so
                // each Name lives in one layer; re-adding to the same layer leaves it for that
                // layer's own update.
                if (_ItemLayers.TryGetValue(id, out check))
                {
                    if (check != layer)
                    {
                        _Layers[check].ReleaseItem(id);
                    }
                }
                if (!_Layers.ContainsKey(layer))
                    _Layers.Add(layer, GetDefaultItem(layer));
                // Records or overwrites the item's layer after the target layer is guaranteed to
                // exist.
                _ItemLayers[id] = layer;
            }
        }

        public bool ContainsItem(Name id, out int layer)
        {
            lock (_Baton)
            {
                return _ItemLayers.TryGetValue(id, out layer);
            }
        }


        public bool ContainsItem(Name id)
        {
            lock(_Baton)
            {
                int layer;
                // Answers from the Name map, not by asking the layers themselves.
                return ContainsItem(id, out layer);
            }
        }

        public bool ContainsItemsByOwner(Guid id)
        {
            lock (_Baton)
            {
                foreach (var layer in _Layers.Values)
                {
                    if (layer.ContainsItemsByOwner(id))
                        return true;
                }
                return false;
            }
        }

        public void SwitchOwners(Guid oldOwner, Guid newOwner)
        {
            lock(_Baton)
            {
                foreach (var layer in _Layers.Values)
                    layer.SwitchOwners(oldOwner, newOwner);
            }
        }

        public void FinalizeFrame()
        {
            lock (_Baton)
            {
                foreach (var layer in _Layers.Values)
                    layer.FinalizeFrame();
            }
        }
    }
}
