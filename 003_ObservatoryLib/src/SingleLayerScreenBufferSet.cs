/*
 * Groups one layer's screen-space serializers into six caches: a generic dynamic cache, regular
 * prims, images, chars, points and quads. Together they act as a single IVaoCacheGroup. Each typed
 * AddOrUpdateItem overload sends an item to the one cache for its type. Release, owner switching,
 * clearing, rendering and frame finalizing go out to every cache in _Groups, in the order of the
 * list built in the constructor. All public members take this layer's own _Baton lock, which is
 * separate from the lock of the layered set holding this object.
 */
namespace ObservatoryLib
{
    using System;
    using System.Collections.Generic;

    public class SingleLayerScreenBufferSet : IVaoCacheGroup<RegularScreenPrimSerializer>, IVaoCacheGroup, IRenderAll, IVaoCacheGroup<ScreenImageSerializer>, IVaoCacheGroup<CharSerializer>, IVaoCacheGroup<Points4Serializer>, IVaoCacheGroup<Quad1Serializer>, IVaoCacheGroup<IVaoSerializer>
    {
        /// <summary>
        /// Fixed at construction; a cache not in this list is never reached by the calls that go
        /// out to every cache, and is never rendered.
        /// </summary>
        private readonly List<IVaoCacheGroup> _Groups;
        private object _Baton = new object();
        public SerializedVaoCacheGroup<RegularScreenPrimSerializer> Prims = new SerializedVaoCacheGroup<RegularScreenPrimSerializer>();
        public SharedScreenImageSerializer Image = new SharedScreenImageSerializer();
        /// <summary>
        /// Set in the constructor rather than inline because it is built from the CharBitmapSource
        /// passed in.
        /// </summary>
        public SharedCharSerializer Char;
        public SharedPoints4Serializer Points = new SharedPoints4Serializer();
        public SharedQuad1Serializer Quads = new SharedQuad1Serializer();
        public SerializedVaoCacheGroup<IVaoSerializer> _DynamicSerializers = new SerializedVaoCacheGroup<IVaoSerializer>();

        public SingleLayerScreenBufferSet(CharBitmapSource charSource)
        {
            Char = new SharedCharSerializer(charSource);
            // List order is the render order within the layer: dynamic serializers draw first and
            // quads last.
            _Groups = new List<IVaoCacheGroup>()
            {
                _DynamicSerializers, Prims, Image, Char, Points, Quads
            };
        }
        public void ReleaseItem(Name id)
        {
            lock (_Baton)
            {
                // The Name is passed to every cache, including ones that do not hold it, so a
                // release does not need to know the item's type.
                foreach (var group in _Groups)
                    group.ReleaseItem(id);
            }
        }

        public void SwitchOwners(Guid oldOwner, Guid newOwner)
        {
            lock(_Baton)
            {
                foreach (var group in _Groups)
                    group.SwitchOwners(oldOwner, newOwner);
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
            }
        }

        /// <summary>
        /// Render all items using their respective shaders and methods.
        /// </summary>
        public void RenderAll(IRenderer renderer)
        {
            lock (_Baton)
            {
                // Each cache renders all its items before the next cache starts.
                foreach (var group in _Groups)
                    group.RenderAll(renderer);
            }
        }

        public void RenderItem(IRenderer renderer, Name id)
        {
            lock(_Baton)
            {
                // Every cache is asked to render the Name, and caches that do not hold it are
                // still called.
                foreach (var group in _Groups)
                    group.RenderItem(renderer, id);
            }
        }

        public bool ContainsItem(Name id)
        {
            lock (_Baton)
            {
                // Stops at the first cache that holds the Name and returns false only after all
                // six say no.
                for (int i = 0; i < _Groups.Count; i++)
                {
                    if (_Groups[i].ContainsItem(id))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The typed overloads each touch only their own cache, so an item is never added to two
        /// caches by one call.
        /// </summary>
        public void AddOrUpdateItem(Guid ownerId, RegularScreenPrimSerializer item)
        {
            lock (_Baton)
            {
                Prims.AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItem(Guid ownerId, ScreenImageSerializer item)
        {
            lock (_Baton)
            {
                Image.AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItem(Guid ownerId, CharSerializer item)
        {
            lock(_Baton)
            {
                Char.AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItem(Guid ownerId, Points4Serializer item)
        {
            lock(_Baton)
            {
                Points.AddOrUpdateItem(ownerId, item);
            }
        }

        public void AddOrUpdateItem(Guid ownerId, Quad1Serializer item)
        {
            lock(_Baton)
            {
                Quads.AddOrUpdateItem(ownerId, item);
            }
        }

        /// <summary>
        /// Overloads are chosen at compile time by the argument's static type, so any item passed
        /// as IVaoSerializer goes to the dynamic cache even if its runtime type has a more specific
        /// overload.
        /// </summary>
        public void AddOrUpdateItem(Guid ownerId, IVaoSerializer item)
        {
            lock(_Baton)
            {
                _DynamicSerializers.AddOrUpdateItem(ownerId, item);
            }
        }


        public void ReleaseItemsByOwner(Guid id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.ReleaseItemsByOwner(id);
            }
        }

        public void RenderItemsByOwner(IRenderer renderer, Guid id)
        {
            lock (_Baton)
            {
                foreach (var group in _Groups)
                    group.RenderItemsByOwner(renderer, id);
            }
        }

        /// <summary>
        /// True as soon as any cache reports an item for the owner.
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
                return false;
            }
        }

        public override string ToString()
        {
            // Lists each cache's NumberOfItems in _Groups order, followed by the type name.
            return $"{_DynamicSerializers.NumberOfItems} Dynamic| {Prims.NumberOfItems} Prims| {Image.NumberOfItems} Images| {Char.NumberOfItems} Chars| {Points.NumberOfItems} Point4s| {Quads.NumberOfItems} Quad1s| {GetType().Name}";
        }

        public void FinalizeFrame()
        {
            lock (_Baton)
            {
                // Passed to each cache in _Groups order under the layer's lock.
                foreach (var group in _Groups)
                    group.FinalizeFrame();
            }
        }
    }
}
