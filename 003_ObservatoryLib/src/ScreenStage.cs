using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Places each child freely by a Placement relative to the stage's box. Children added without
    /// a placement cover the whole box. The stage's own content size is its minimum size only:
    /// children may reach outside it.
    /// </summary>
    public class ScreenStage : ScreenBase
    {
        protected Dictionary<ScreenBase, Placement> _Placements = new Dictionary<ScreenBase, Placement>();
        protected Vector2d _MinSize;

        private readonly Dictionary<ScreenBase, Stencil> _ChildStencils = new Dictionary<ScreenBase, Stencil>();
        private readonly Dictionary<ScreenBase, Action<MouseDragEventArgs>> _DragHandlers = new Dictionary<ScreenBase, Action<MouseDragEventArgs>>();
        private readonly Dictionary<ScreenBase, Vector2d> _DragStartOffsets = new Dictionary<ScreenBase, Vector2d>();

        public ScreenStage(string name = null) : base(name) { }

        /// <summary>
        /// Adds the child at the placement (or moves it there if it is already on this stage),
        /// depth layers above the stage's base layer. A stencil clips the child on top of the
        /// stage's own clip; with enableDragging the mouse can drag it around, which changes its
        /// pixel offset. Done at the next sync.
        /// </summary>
        public void PlaceChild(ScreenBase child, Placement placement, int depth = 0, Stencil? stencil = null, bool enableDragging = false)
        {
            DoAtSync(() =>
            {
                var own = Stencil.Auto(stencil);
                if (own.HasValue) _ChildStencils[child] = own.Value;
                else _ChildStencils.Remove(child);

                _Placements[child] = placement;
                if (ContainsChild(child))
                {
                    child.AssignLayerOffset(depth);
                    UpdateChildStencils();
                }
                else
                {
                    AddScreenChild(child, -1, depth);
                }
                SetDragging(child, enableDragging);
            });
        }

        /// <summary>
        /// Places the child's alignment point at a pixel position from the stage's upper left.
        /// </summary>
        public void PlaceChildLiteral(ScreenBase child, Vector2d pixelLocation, AlignmentType alignH = AlignmentType.Low, AlignmentType alignV = AlignmentType.Low, int depth = 0, bool enableDragging = false)
        {
            PlaceChild(child, Placement.Literal(pixelLocation, alignH, alignV), depth, null, enableDragging);
        }

        /// <summary>
        /// Places the child's alignment point at a fraction of the stage's size, growing it to
        /// expandTo of the stage's size when given.
        /// </summary>
        public void PlaceChildFractional(ScreenBase child, Vector2d fraction, Vector2d? expandTo = null, AlignmentType alignH = AlignmentType.Low, AlignmentType alignV = AlignmentType.Low, int depth = 0, bool enableDragging = false)
        {
            PlaceChild(child, Placement.Fractional(fraction, expandTo ?? new Vector2d(0, 0), alignH, alignV), depth, null, enableDragging);
        }

        /// <summary>
        /// Moves a child to a new placement at the next sync.
        /// </summary>
        public void UpdatePlacement(ScreenBase child, Placement placement)
        {
            DoAtSync(() => _Placements[child] = placement);
        }

        /// <summary>
        /// The placements of the children now on the stage.
        /// </summary>
        public Dictionary<ScreenBase, Placement> GetAllPlacements()
        {
            lock (_Baton)
            {
                return _Children.Where(c => _Placements.ContainsKey(c)).ToDictionary(c => c, c => _Placements[c]);
            }
        }

        public void SetMinSize(Vector2d size)
        {
            _MinSize = size;
            OnContentSizeUpdated();
        }

        public void SetMinSize(double width, double height)
        {
            SetMinSize(new Vector2d(width, height));
        }

        public void SetMinWidth(double width)
        {
            SetMinSize(new Vector2d(width, _MinSize.Y));
        }

        public void SetMinHeight(double height)
        {
            SetMinSize(new Vector2d(_MinSize.X, height));
        }

        /// <summary>
        /// Clips every child of the stage, and their children, to the stencil (within any clip the
        /// stage already gets from its parent). Takes effect at once, so it can be set during
        /// layout.
        /// </summary>
        public void SetStencil(Stencil stencil)
        {
            lock (_Baton)
            {
                Stencil = stencil;
            }
        }

        public override Vector2d CalculateContentSize()
        {
            return _MinSize;
        }

        protected override Stencil StencilForChild(ScreenBase child)
        {
            Stencil own;
            if (_ChildStencils.TryGetValue(child, out own)) return Stencil.Combine(Stencil, own);
            return Stencil;
        }

        protected override void LayoutContent(int baseLayer, Vector2d location, Vector2d size)
        {
            var children = ChildrenSnapshot();
            ForgetRemovedChildren(children);
            foreach (var child in children)
            {
                Placement placement;
                lock (_Baton)
                {
                    _Placements.TryGetValue(child, out placement);
                }
                Vector2d childLocation = location;
                Vector2d childSize = size;
                if (placement != null)
                {
                    placement.Resolve(location, size, child.ContentSize(), out childLocation, out childSize);
                }
                child.LayoutAndSerialize(baseLayer + child.LayerAboveParent, childLocation, childSize);
            }
        }

        /// <summary>
        /// Drops the placements, clips and drag hooks of children that have left the stage.
        /// </summary>
        private void ForgetRemovedChildren(List<ScreenBase> children)
        {
            lock (_Baton)
            {
                if (_Placements.Count == 0 && _ChildStencils.Count == 0 && _DragHandlers.Count == 0) return;
                var present = new HashSet<ScreenBase>(children);
                foreach (var gone in _Placements.Keys.Where(c => !present.Contains(c)).ToList()) _Placements.Remove(gone);
                foreach (var gone in _ChildStencils.Keys.Where(c => !present.Contains(c)).ToList()) _ChildStencils.Remove(gone);
                foreach (var gone in _DragHandlers.Keys.Where(c => !present.Contains(c)).ToList()) SetDragging(gone, false);
                foreach (var gone in _DragStartOffsets.Keys.Where(c => !present.Contains(c)).ToList()) _DragStartOffsets.Remove(gone);
            }
        }

        private void SetDragging(ScreenBase child, bool enableDragging)
        {
            Action<MouseDragEventArgs> handler;
            var has = _DragHandlers.TryGetValue(child, out handler);
            if (enableDragging && !has)
            {
                handler = m => DragChild(child, m);
                _DragHandlers[child] = handler;
                child.Actions.Drag += handler;
            }
            else if (!enableDragging && has)
            {
                child.Actions.Drag -= handler;
                _DragHandlers.Remove(child);
            }
        }

        /// <summary>
        /// A drag keeps the child's placement and moves its pixel offset with the pointer, from
        /// where it was when the drag started.
        /// </summary>
        private void DragChild(ScreenBase child, MouseDragEventArgs m)
        {
            DoAtSync(() =>
            {
                Placement p;
                if (!_Placements.TryGetValue(child, out p)) return;
                if (m.IsResetting) _DragStartOffsets[child] = p.PixelOffset;
                Vector2d start;
                if (!_DragStartOffsets.TryGetValue(child, out start)) return;
                UpdatePlacement(child, new Placement(p.Fraction, p.ExpandTo, start + m.DragDelta, p.AlignH, p.AlignV));
            });
        }
    }
}
