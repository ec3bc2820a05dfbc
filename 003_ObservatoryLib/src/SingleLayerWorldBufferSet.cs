/*
 * Collects the vertex-array caches of one world layer and fans calls out to them under one lock.
 * Images go to one of two shared image serializers depending on their VAO type. Arbitrary
 * serializers go to a dynamic group. Point serializers sit in a dictionary keyed by owner. Every
 * release, clear, render, lookup, owner switch and frame finalisation walks the three groups in
 * list order and then the point serializers. As a result, bitmaps are handed to the renderer
 * before value images, dynamic serializers and points.
 */
namespace ObservatoryLib
{
    using System;
    using System.Collections.Generic;

    public class SingleLayerWorldBufferSet : IVaoCacheGroup<WorldImageSerializer>, IVaoCacheGroup, IRenderAll
    {
        public SharedWorldImageSerializer Image = new SharedWorldImageSerializer();
        /// <summary>
        /// Value images (a RealImage's values through the colour map) draw with a program of their
        /// own, and a shared serializer draws all its items with the type of its first: they are
        /// kept apart from the bitmaps.
        /// </summary>
        private SharedWorldImageSerializer _ValueImages = new SharedWorldImageSerializer();
        /// <summary>
        /// Keyed by the Name built from the owner's Guid, not by item id. These serializers are not
        /// in _Groups, so every fan-out loop below visits them separately, after the groups.
        /// </summary>
        public Dictionary<Name, SharedSingleWorldPointSerializer> SinglePoints = new Dictionary<Name, SharedSingleWorldPointSerializer>();
        private bool _DepthTest;

        public readonly List<IVaoCacheGroup> _Groups;
        /// <summary>
        /// One lock covers all three groups and the dictionary. AddOrUpdateItem can replace a
        /// SinglePoints entry while another thread renders, and changing a Dictionary while it is
        /// being enumerated throws.
        /// </summary>
        private object _Baton = new object();
        public SerializedVaoCacheGroup<IVaoSerializer> _DynamicSerializers = new SerializedVaoCacheGroup<IVaoSerializer>();

        public SingleLayerWorldBufferSet(bool depthTest)
        {
            _DepthTest = depthTest;
            // Only the dynamic group receives the depth-test flag here; the two image serializers
            // are created without it.
            _DynamicSerializers.DepthTest = depthTest;
            // List order is visit order: bitmaps, then value images, then dynamic serializers.
            // RenderAll draws in that sequence, before any point serializer.
            _Groups = new List<IVaoCacheGroup>()
            {
                Image, _ValueImages, _DynamicSerializers, 
            };
        }

        /// <summary>
        /// Release an item from every <see cref="SharedVaoSerializer"/>.
        /// </summary>
        public void ReleaseItem(Name id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.ReleaseItem(id);
                foreach (var pair in SinglePoints)
                    pair.Value.ReleaseItem(id);
            }
        }

        /// <summary>
        /// Remove all items.
        /// </summary>
        public void Clear()
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.Clear();
                foreach (var pair in SinglePoints)
                    pair.Value.Clear();
            }
        }

        /// <summary>
        /// Render all items using their respective shaders and methods.
        /// </summary>
        public void RenderAll(IRenderer renderer)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.RenderAll(renderer);
                foreach (var pair in SinglePoints)
                    pair.Value.RenderAll(renderer);
            }
        }

        /// <summary>
        /// Unlike ContainsItem, this does not stop at the first holder: every group and every point
        /// serializer is asked to render the id.
        /// </summary>
        public void RenderItem(IRenderer renderer, Name id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.RenderItem(renderer, id);
                foreach (var pair in SinglePoints)
                    pair.Value.RenderItem(renderer, id);
            }
        }

        public bool ContainsItem(Name id)
        {
            lock (_Baton)
            {
                // Returns true at the first group holding the id, so later groups and the point
                // serializers are not queried. It returns false only after every one has answered
                // no.
                foreach (var group in _Groups)
                {
                    if (group.ContainsItem(id))
                        return true;
                }
                foreach (var shared in SinglePoints)
                {
                    if (shared.Value.ContainsItem(id))
                        return true;
                }
                return false;
            }
        }

        public void AddOrUpdateItem(Guid ownerId, SharedSingleWorldPointSerializer item)
        {
            lock (_Baton)
            {
                // Keyed by owner, not by item id: a second point serializer from the same owner
                // replaces the first, whose items are released.
                var owner = new Name(ownerId);
                // Because of the != check, re-adding the same instance keeps its items. Only a
                // different serializer for that owner clears the old one before the entry is
                // overwritten.
                if (SinglePoints.TryGetValue(owner, out var old) && old != item)
                    old.Clear();
                SinglePoints[owner] = item;
            }
        }

        public void AddOrUpdateItem(Guid ownerId, WorldImageSerializer item)
        {
            // Items whose Vao is WorldValueImage go to _ValueImages and every other image goes to
            // Image. A shared serializer therefore never mixes bitmaps with value images drawn by
            // the other program.
            lock (_Baton)
            {
                (item.Vao == VaoType.WorldValueImage ? _ValueImages : Image).AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItemDynamic(Guid ownerId, IVaoSerializer serializer)
        {
            lock (_Baton)
            {
                // Any IVaoSerializer lands here whatever its VAO type. This group carries the
                // depth-test flag set in the constructor.
                _DynamicSerializers.AddOrUpdateItem(ownerId, serializer);
            }
        }


        public void ReleaseItemsByOwner(Guid id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.ReleaseItemsByOwner(id);
                foreach (var pair in SinglePoints)
                    pair.Value.ReleaseItemsByOwner(id);
            }
        }

        public void SwitchOwners(Guid oldOwner, Guid newOwner)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.SwitchOwners(oldOwner, newOwner);
                foreach (var pair in SinglePoints)
                    pair.Value.SwitchOwners(oldOwner, newOwner);
            }
        }

        public void RenderItemsByOwner(IRenderer renderer, Guid id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.RenderItemsByOwner(renderer, id);
                foreach (var pair in SinglePoints)
                    pair.Value.RenderItemsByOwner(renderer, id);
            }
        }

        /// <summary>
        /// Answers true as soon as any group, or then any point serializer, reports an item for
        /// this owner, checking in the same order as ContainsItem.
        /// </summary>
        public bool ContainsItemsByOwner(Guid id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                {
                    if (group.ContainsItemsByOwner(id))
                        return true;
                }
                foreach (var pair in SinglePoints)
                {
                    if (pair.Value.ContainsItemsByOwner(id))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Visits the groups and then the point serializers, in the same order as RenderAll.
        /// </summary>
        public void FinalizeFrame()
        {
            foreach (var group in _Groups)
                group.FinalizeFrame();
            foreach (var pair in SinglePoints)
                pair.Value.FinalizeFrame();
        }
    }
}
