namespace ObservatoryLib
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Screen overlays are drawn only by the inherited RenderAll: ascending layer order with depth
    /// testing off.
    /// </summary>
    public class ScreenBufferSet : LayerSetOfBufferSets<SingleLayerScreenBufferSet>
    {
        /// <summary>
        /// CharBitmapSource s which provides the texture atlas for all Char serializers
        /// in this ScreenBufferSet.
        /// </summary>
        public CharBitmapSource CharSource;

        /// <summary>
        /// Create a <see cref="ScreenBufferSet"/> using the given char bitmap source.
        /// </summary>
        public ScreenBufferSet(CharBitmapSource charSource)
        {
            CharSource = charSource;
        }

        /// <summary>
        /// Add or update the given <see cref="RegularScreenPrimSerializer"/>, under the given
        /// ownerId, to this itmes layer.
        /// </summary>
        public void AddOrUpdate(Guid ownerId, int layer, RegularScreenPrimSerializer item)
        {
            lock (_Baton)
            {
                // Must come first: it creates the layer when missing, so the indexer on the next
                // line cannot miss.
                PrepareLayersForItem(item.Id, layer);
                _Layers[layer].AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Add or update the given <see cref="ScreenImageSerializer"/>, under the given
        /// ownerId, to this itmes layer.
        /// </summary>
        public void AddOrUpdate(Guid ownerId, int layer, ScreenImageSerializer item)
        {
            lock (_Baton)
            {
                PrepareLayersForItem(item.Id, layer);
                _Layers[layer].AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Add or update the given <see cref="CharSerializer"/>, under the given
        /// ownerId, to this itmes layer.
        /// </summary>
        public void AddOrUpdate(Guid ownerId, int layer, CharSerializer item)
        {
            lock(_Baton)
            {
                PrepareLayersForItem(item.Id, layer);
                _Layers[layer].AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Add or update the given <see cref="Points4Serializer"/>, under the given
        /// ownerId, to this itmes layer.
        /// </summary>
        public void AddOrUpdate(Guid ownerId, int layer, Points4Serializer item)
        {
            lock(_Baton)
            {
                PrepareLayersForItem(item.Id, layer);
                _Layers[layer].AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Add or update the given <see cref="Quad1Serializer"/>, under the given
        /// ownerId, to this itmes layer.
        /// </summary>
        public void AddOrUpdate(Guid ownerId, int layer, Quad1Serializer item)
        {
            lock(_Baton)
            {
                PrepareLayersForItem(item.Id, layer);
                _Layers[layer].AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Add or update the given <see cref="IVaoSerializer"/>, under the given
        /// ownerId, to this itmes layer.
        /// </summary>
        public void AddOrUpdate(Guid ownerId, int layer, IVaoSerializer item)
        {
            lock (_Baton)
            {
                PrepareLayersForItem(item.Id, layer);
                _Layers[layer].AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Every layer gets the same char source.
        /// </summary>
        protected override SingleLayerScreenBufferSet GetDefaultItem(int layer)
        {
            return new SingleLayerScreenBufferSet(CharSource);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if(_Layers.Count == 0)
            {
                sb.AppendLine("No layers");
            }
            else
            {
                // Sorted by key to match draw order; each line reads like "L2|3 Dynamic| 0 Prims|
                // ...".
                foreach(var pair in _Layers.OrderBy(i=>i.Key))
                    sb.AppendLine("L" + pair.Key + "|" + pair.Value.ToString());
            }
            sb.AppendLine(GetType().FullName);
            return sb.ToString();
        }
    }
}
