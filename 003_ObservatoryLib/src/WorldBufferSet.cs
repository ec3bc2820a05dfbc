/*
 * Layers world-space buffer sets in which layer 0 is special. GetDefaultItem builds layer 0 with a
 * true depth-test flag and every other layer with false, and adds with no layer go to 0. RenderAll
 * draws the non-zero layers in ascending key order with depth testing off. It then turns depth
 * testing on and draws layer 0, so layer-0 content is depth tested and drawn after all other
 * layers.
 */
namespace ObservatoryLib
{
    using System;
    using System.Linq;

    public class WorldBufferSet : LayerSetOfBufferSets<SingleLayerWorldBufferSet>
    {
        public CharBitmapSource CharSource;

        /// <summary>
        /// Null means the default layer 0; any other value is used as given, negatives included.
        /// </summary>
        private int GetLayer(int? layer)
        {
            if(layer == null) { return 0; }
            return layer.Value;
        }

        public WorldBufferSet(CharBitmapSource charSource = null)
        {
            CharSource = charSource;
        }

        public void AddOrUpdateItem(Guid ownerId, SharedSingleWorldPointSerializer item, int? layer = null)
        {
            lock(_Baton)
            {
                layer = GetLayer(layer);
                // Placing the item first makes sure _Layers[layer] exists for the next line.
                PrepareLayersForItem(item.Id, layer.Value);
                _Layers[layer.Value].AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItem(Guid ownerId, WorldImageSerializer item, int? layer = null)
        {
            lock (_Baton)
            {
                layer = GetLayer(layer);
                PrepareLayersForItem(item.Id, layer.Value);
                _Layers[layer.Value].AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItemDynamic(Guid ownerId, IVaoSerializer serializer, int? layer = null)
        {
            lock(_Baton)
            {
                layer = GetLayer(layer);
                PrepareLayersForItem(serializer.Id, layer.Value);
                _Layers[layer.Value].AddOrUpdateItemDynamic(ownerId, serializer);
            }
        }

        public void RenderAll(IRenderer renderer)
        {
            renderer.ToggleDepthTest(false);
            RenderOrderedItems(renderer);
            renderer.ToggleDepthTest(true);
            RenderUnorderedItems(renderer);
        }

        /// <summary>
        /// Layers -1, 0 and 3 render as -1 then 3; layer 0 is left to RenderUnorderedItems.
        /// </summary>
        public void RenderOrderedItems(IRenderer renderer)
        {
            foreach(var layer in _Layers.Keys.OrderBy(i=>i))
            {
                if (layer != 0)
                    _Layers[layer].RenderAll(renderer);
            }
        }

        public void RenderUnorderedItems(IRenderer renderer)
        {
            lock (_Baton)
            {
                // Nothing is drawn if no item has ever created layer 0.
                if (!_Layers.ContainsKey(0)) { return; }
                _Layers[0].RenderAll(renderer);
            }
        }

        protected override SingleLayerWorldBufferSet GetDefaultItem(int layer)
        {
            return new SingleLayerWorldBufferSet(layer == 0);
        }
    }
}
