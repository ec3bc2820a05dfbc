using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// An element of the in-GL screen UI: a tree of children laid out in window pixels, with Y
    /// growing downward from the upper left.
    ///
    /// Layout is pushed from the root: a parent calls
    /// child.LayoutAndSerialize(baseLayer + child.LayerAboveParent, location, size), where
    /// location is the child's upper left and size the space it is given. An element writes its
    /// serializers into the sync's screen buffer set and ends with DoneSerializing; ShortCircuit
    /// lets it skip the work when its box and layer are unchanged and nothing about it changed
    /// since the last layout. Elements are never serialized on their own: the ScreenPlatform at the
    /// root lays the tree out when the sync serializes it.
    /// </summary>
    public abstract class ScreenBase : SyncableTreeBase<ScreenBase>, IColorSyncable
    {
        public ScreenBase(string name = null) : base(name) { }

        #region layout / serialization protocol

        /// <summary>
        /// Cached result of CalculateContentSize; null until ContentSize() is asked for and again
        /// after OnContentSizeUpdated.
        /// </summary>
        public Vector2d? _ContentSize;

        protected Vector2d _LastLocation;
        protected Vector2d _LastAllocatedSize;
        private int _LastLayer;
        private bool _HasSerialized;
        /// <summary>
        /// Set when something that layout depends on changed outside a sync pass of this element
        /// (content size, stencil, children, layer, being re-added to a sync).
        /// </summary>
        private bool _NeedsLayout = true;

        private int _LayerAboveParent;
        private double? _AspectRatio;

        /// <summary>
        /// Upper left of the box this element was last laid out in, in window pixels.
        /// </summary>
        public Vector2d Location { get; protected set; }

        /// <summary>
        /// Layers drawn above the parent's base layer; a parent adds it to its own base layer when
        /// laying this element out.
        /// </summary>
        public int LayerAboveParent => _LayerAboveParent;

        /// <summary>
        /// Number of layers this element and its children draw in, counted from its base layer.
        /// Placing a sibling at this depth draws it above everything this element draws.
        /// </summary>
        public int ContentLayers
        {
            get
            {
                var layers = 1;
                foreach (var c in ChildrenSnapshot())
                {
                    layers = Math.Max(layers, c.LayerAboveParent + c.ContentLayers);
                }
                return layers;
            }
        }

        /// <summary>
        /// Lays this element out with its upper left at location in the given size. The default
        /// lays every child over the whole box; containers override LayoutContent, leaves override
        /// this method.
        /// </summary>
        public virtual void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            if (ShortCircuit(baseLayer, location, size)) { DoneSerializing(baseLayer, location, size); return; }
            LayoutAndSerializeDontCallDone(baseLayer, location, size);
            DoneSerializing(baseLayer, location, size);
        }

        /// <summary>
        /// The layout of the children without the done step. With an aspect ratio set, the
        /// children get the largest box of that ratio centred in the given one.
        /// </summary>
        protected void LayoutAndSerializeDontCallDone(int baseLayer, Vector2d location, Vector2d size)
        {
            if (_AspectRatio.HasValue && size.X > 0 && size.Y > 0)
            {
                var ratio = _AspectRatio.Value;
                var fitted = size.X / size.Y > ratio ? new Vector2d(size.Y * ratio, size.Y) : new Vector2d(size.X, size.X / ratio);
                location = location + (size - fitted) * 0.5;
                size = fitted;
            }
            LayoutContent(baseLayer, location, size);
        }

        /// <summary>
        /// Lays the children out in the given box. The default puts every child over the whole box.
        /// </summary>
        protected virtual void LayoutContent(int baseLayer, Vector2d location, Vector2d size)
        {
            foreach (var c in ChildrenSnapshot())
            {
                c.LayoutAndSerialize(baseLayer + c.LayerAboveParent, location, size);
            }
        }

        /// <summary>
        /// True when the element was already laid out at this layer, location and size and nothing
        /// about it changed since: it has not synchronized (every change goes through a sync
        /// pass), its content size, stencil and children are unchanged, and it has not joined a
        /// sync again. Its serializers are then still valid.
        /// </summary>
        protected bool ShortCircuit(int baseLayer, Vector2d location, Vector2d size)
        {
            return _HasSerialized && !_SyncedWithoutSerialization && !_NeedsLayout
                && baseLayer == _LastLayer && location == _LastLocation && size == _LastAllocatedSize;
        }

        /// <summary>
        /// Ends a layout: records the box and layer for ShortCircuit and Location.
        /// </summary>
        protected void DoneSerializing(int baseLayer, Vector2d location, Vector2d size)
        {
            Location = location;
            _LastLocation = location;
            _LastAllocatedSize = size;
            _LastLayer = baseLayer;
            _HasSerialized = true;
            _NeedsLayout = false;
            _SyncedWithoutSerialization = false;
        }

        /// <summary>
        /// Screen elements are serialized by layout, which the root platform starts, so a plain
        /// serialize pass does nothing here.
        /// </summary>
        public override void Serialize()
        {
        }

        /// <summary>
        /// The size this element would like. Zero on an axis means it stretches to whatever it is
        /// given. The default is the largest content size among the children.
        /// </summary>
        public virtual Vector2d CalculateContentSize()
        {
            var size = new Vector2d(0, 0);
            foreach (var c in ChildrenSnapshot())
            {
                size = size.ComponentWiseMax(c.ContentSize());
            }
            return size;
        }

        /// <summary>
        /// CalculateContentSize, cached until OnContentSizeUpdated.
        /// </summary>
        public Vector2d ContentSize()
        {
            var cached = _ContentSize;
            if (cached.HasValue) return cached.Value;
            var size = CalculateContentSize();
            _ContentSize = size;
            return size;
        }

        /// <summary>
        /// Raised after the content size changed; the parent listens and lays out again.
        /// </summary>
        public event Action ContentSizeUpdated;

        /// <summary>
        /// Drops the cached content size, asks for a new layout and tells the parent (and any other
        /// listener) through ContentSizeUpdated.
        /// </summary>
        protected void OnContentSizeUpdated()
        {
            _ContentSize = null;
            MarkNeedsLayout();
            ContentSizeUpdated?.Invoke();
        }

        private void MarkNeedsLayout()
        {
            _NeedsLayout = true;
            OnSourceUpdatedInternally();
        }

        /// <summary>
        /// Keeps the content of this element square (1) or at another width to height ratio: the
        /// children are laid out in the largest box of that ratio centred in the given one.
        /// </summary>
        public void SetAspectRatio(double ratio)
        {
            _AspectRatio = ratio;
            MarkNeedsLayout();
        }

        /// <summary>
        /// Sets LayerAboveParent, e.g. -1 to draw below the parent's base layer.
        /// </summary>
        public void AssignLayerOffset(int layerOffset)
        {
            _LayerAboveParent = layerOffset;
            MarkNeedsLayout();
        }

        public override void WasAddedToSync(IPlotSyncBase sync)
        {
            lock (_Baton)
            {
                base.WasAddedToSync(sync);
                // Serializers are made again in a new sync, so the next layout cannot be skipped.
                _NeedsLayout = true;
            }
        }

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                base.RemoveFromSync();
                // Leaving the sync releases the serializers.
                _HasSerialized = false;
            }
        }

        #endregion

        #region stencil

        private Stencil _OwnStencil = Stencil.None;
        private Stencil _InheritedStencil = Stencil.None;
        private Stencil _Stencil = Stencil.None;

        /// <summary>
        /// The clip rectangle this element draws with (window pixels, Stencil.None for none). It is
        /// the intersection of what was set on this element and what its parent clips its children
        /// to; a change is passed down to every child.
        /// </summary>
        protected Stencil Stencil
        {
            get { return _Stencil; }
            set
            {
                _OwnStencil = value;
                UpdateStencil();
            }
        }

        private void SetInheritedStencil(Stencil stencil)
        {
            _InheritedStencil = stencil;
            UpdateStencil();
        }

        private void UpdateStencil()
        {
            var combined = Stencil.Combine(_InheritedStencil, _OwnStencil);
            if (combined.Equals(_Stencil)) return;
            _Stencil = combined;
            MarkNeedsLayout();
            UpdateChildStencils();
        }

        /// <summary>
        /// Passes the stencil down again, e.g. after the clip of one child changed.
        /// </summary>
        protected void UpdateChildStencils()
        {
            foreach (var c in ChildrenSnapshot())
            {
                c.SetInheritedStencil(StencilForChild(c));
            }
        }

        /// <summary>
        /// What this element clips a child to; a stage adds the stencil a child was placed with.
        /// </summary>
        protected virtual Stencil StencilForChild(ScreenBase child)
        {
            return Stencil;
        }

        #endregion

        #region children

        private readonly HashSet<ScreenBase> _WatchedChildren = new HashSet<ScreenBase>();

        /// <summary>
        /// Adds a child drawn layerAboveParent layers above this element's base layer. A
        /// non-negative index replaces the child at that index.
        /// </summary>
        protected void AddScreenChild(ScreenBase child, int index = -1, int layerAboveParent = 0)
        {
            lock (_Baton)
            {
                child._LayerAboveParent = layerAboveParent;
                AddChildToTree(child, index);
                if (_WatchedChildren.Add(child))
                {
                    child.ContentSizeUpdated += () => OnChildContentSizeUpdated(child);
                }
                child.SetInheritedStencil(StencilForChild(child));
            }
            OnContentSizeUpdated();
        }

        /// <summary>
        /// Removes the child at the next sync (at once when called during this element's sync).
        /// </summary>
        protected void RemoveScreenChild(ScreenBase child)
        {
            RemoveChild(child);
            DoAtSync(() => OnContentSizeUpdated());
        }

        private void OnChildContentSizeUpdated(ScreenBase child)
        {
            // Children that were removed since keep the handler; only current ones count.
            if (child.Parent != this) return;
            OnContentSizeUpdated();
        }

        /// <summary>
        /// A copy of the children, safe to walk while the tree changes.
        /// </summary>
        protected List<ScreenBase> ChildrenSnapshot()
        {
            lock (_Baton)
            {
                return _Children.ToList();
            }
        }

        #endregion

        #region mouse-alive fading

        private Func<MouseEventArgs, double> _AliveFunc;
        private bool _ListeningForAlive;
        private double _AliveFactor = 1;

        /// <summary>
        /// Called with a new factor from 1 (fully shown) to 0 (faded out) when the mouse-alive
        /// function gives a different value. The default passes it to every child.
        /// </summary>
        protected virtual void OnAliveFactorChanged(double factor)
        {
            foreach (var c in ChildrenSnapshot())
            {
                c.OnAliveFactorChanged(factor);
            }
        }

        /// <summary>
        /// Fades this element by the mouse position: on each mouse move the function gives the
        /// factor (1 shown, 0 hidden).
        /// </summary>
        public void SetIsMouseAlive(Func<MouseEventArgs, double> aliveFactor)
        {
            SetIsMouseAliveProxy(null, aliveFactor);
        }

        /// <summary>
        /// Makes this element's fading follow another element: the factor comes from aliveFactor,
        /// or, when it is null, is the proxy's own factor (so a proxy that does not fade keeps
        /// this element fully shown). With both null the fading stops and the element is shown
        /// fully.
        /// </summary>
        public void SetIsMouseAliveProxy(ScreenBase proxy, Func<MouseEventArgs, double> aliveFactor)
        {
            if (aliveFactor == null && proxy != null)
            {
                aliveFactor = m => proxy._AliveFactor;
            }
            lock (_Baton)
            {
                _AliveFunc = aliveFactor;
                if (aliveFactor != null && !_ListeningForAlive)
                {
                    _ListeningForAlive = true;
                    Actions.MouseMoveOccurred += OnMouseMovedForAlive;
                }
            }
            if (aliveFactor == null) SetAliveFactor(1);
        }

        private void OnMouseMovedForAlive(MouseEventActivatedArgs m)
        {
            var f = _AliveFunc;
            if (f == null || m == null) return;
            SetAliveFactor(f(m));
        }

        private void SetAliveFactor(double factor)
        {
            lock (_Baton)
            {
                if (factor == _AliveFactor) return;
                _AliveFactor = factor;
            }
            OnAliveFactorChanged(factor);
        }

        /// <summary>
        /// Mouse-alive factor from the mouse's distance to the box this element was last laid out
        /// in: along X, along Y, or the larger of the two gaps. Zero inside the box.
        /// </summary>
        public double OnMouseAliveFunc(MouseEventArgs m, XYDistType distType, double fullyAliveDistance, double deadDistance)
        {
            var min = Location;
            var max = Location + _LastAllocatedSize;
            var xDist = Math.Max(0, Math.Max(min.X - m.X, m.X - max.X));
            var yDist = Math.Max(0, Math.Max(min.Y - m.Y, m.Y - max.Y));
            double distance;
            switch (distType)
            {
                case XYDistType.XOnly: distance = xDist; break;
                case XYDistType.YOnly: distance = yDist; break;
                default: distance = Math.Max(xDist, yDist); break;
            }
            return DefaultAliveFactorFromDistance(distance, fullyAliveDistance, deadDistance);
        }

        /// <summary>
        /// 1 up to fullyAliveDistance, 0 from deadDistance on, linear in between: with 10 and 100
        /// a distance of 55 gives 0.5.
        /// </summary>
        public static double DefaultAliveFactorFromDistance(double distance, double fullyAliveDistance, double deadDistance)
        {
            if (distance <= fullyAliveDistance) return 1;
            if (distance >= deadDistance) return 0;
            return (deadDistance - distance) / (deadDistance - fullyAliveDistance);
        }

        #endregion
    }
}
