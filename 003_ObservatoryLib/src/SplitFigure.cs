using System;
using System.Collections.Generic;
using System.Linq;
using Color = ObservatoryLib.Drawing.Color;
using Point = ObservatoryLib.Drawing.Point;
using Rectangle = ObservatoryLib.Drawing.Rectangle;
using RectangleF = ObservatoryLib.Drawing.RectangleF;
using Size = ObservatoryLib.Drawing.Size;

namespace ObservatoryLib
{
    /// <summary>
    /// A <see cref="Figure"/> which contains one or more <see cref="Viz"/> treating the <see cref="Viz"/> as split
    /// plots which fill a single rectangular area.  Provides GUI facilities for adjusting the layout of plots.
    /// </summary>
    public class SplitFigure : Figure
    {
        SplitFigureScreenOverlay Overlay;

        ScreenOnlyViz Screen;

        SplitAreaTree<Viz> _Tree;

        bool _AllowTweens;



        Size _LastSize;

        /// <summary>
        /// Create a new <see cref="SplitFigure"/> with a single child <paramref name="viz"/>
        /// </summary>
        /// <param name="viz"></param>
        public SplitFigure(Viz viz) : this(true, viz)
        {
        }

        private Dictionary<IPlotSyncBase, RectTargetChaser> _Chasers = new Dictionary<IPlotSyncBase, RectTargetChaser>();

        private TimeSpan _TweenTime = TimeSpan.FromSeconds(0.25);

        /// <summary>
        /// Create a new <see cref="SplitFigure"/> with child <paramref name="viz"/> split horizontally (if <paramref name="horizontal"/> =false then vertically). 
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="viz"></param>
        public SplitFigure(bool horizontal, params Viz[] viz) : base(viz.Select(i => i.Sync).ToArray())
        {
            _Tree = new SplitAreaTree<Viz>(viz, RectangularArea.UnitSquare(), horizontal);



            Overlay = new SplitFigureScreenOverlay();
            Overlay.HideNode += HideChild;
            Overlay.CloseNode += RemoveChild;
            Overlay.UnHideNode += UnhideChild;
            Overlay.SwapNodes += SwapChildren;
            Overlay.BorderDragging += BorderDragging;

            Screen = new ScreenOnlyViz();
            Screen.SetClearColor(null);
            Screen.Add(Overlay);

            RegisterChild(Screen);

            Screen.FrameComplete += OnFrameComplete;
            OnLayoutUpdated();
        }

        /// <summary>
        /// Retrieve a mapping of <see cref="Viz"/> to their current areas in the Figure before any animations occur
        /// </summary>
        /// <returns></returns>
        public Dictionary<Viz, RectangularArea> AllVizAreas()
        {
            return _Tree.GetAllLeaves().ToDictionary(i => i.Item, i => i.Area);
        }

        /// <summary>
        /// Add a <see cref="Viz"/> as a sibling of <paramref name="child"/> in the horizontal if <paramref name="horizontal"/> =true
        /// and vertical if =false aligment.
        ///  Resizes <paramref name="child"/> plot and <paramref name="newPlots"/> to both take up an equal amount of
        /// the space .
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="child"></param>
        /// <param name="newPlots"></param>
        public void SplitChild(bool horizontal, Viz child, params Viz[] newPlots)
        {
            if (!_Tree.SplitChild(horizontal, child, newPlots))
            {
                throw new Exception("Child could not be found to split on " + child);
            }
            foreach (var p in newPlots)
            {
                RegisterChild(p);
            }


            OnLayoutUpdated();
        }

        /// <summary>
        /// Split collection of items <paramref name="plots"/> so that the whole figure is divided up
        /// (adding a sibling to each existing plot).  If <paramref name="horizontal"/> then sort in the order they appear in the array from min x to max x, otherwise sort them
        /// from left to right top to bottom.
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="plots"></param>
        public void Split(bool horizontal, params Viz[] plots)
        {
            foreach (var p in plots)
                RegisterChild(p);

            _Tree.AddChild(horizontal, plots);
            // Structural changes animate. The flag is cleared by ChaserCompleted once every chaser
            // has finished.
            _AllowTweens = true;

            OnLayoutUpdated();
        }

        /// <summary>
        /// Remove <paramref name="plot"/> from the figure, redistributing the space as equally as possible between the remaining plots
        /// </summary>
        /// <param name="plot"></param>
        public void UnSplit(Viz plot)
        {
            if (!_Tree.RemoveChild(plot))
            {
                throw new Exception("Could not remove plot from figure " + plot);
            }

            // The chaser is dropped so that a later re-add of the same sync starts fresh instead
            // of tweening from a stale rectangle.
            _Chasers.Remove(plot.Sync);
            UnregisterChild(plot);
            _AllowTweens = true;

            OnLayoutUpdated();
        }

        /// <summary>
        /// Swap the 2 plots <paramref name="childA"/> and <paramref name="childB"/> if the tree contains them once each.
        /// </summary>
        /// <param name="childA"></param>
        /// <param name="childB"></param>
        public void SwapChildren(SplitAreaTree<Viz> childA, SplitAreaTree<Viz> childB)
        {
            if (!_Tree.SwapChildren(childA, childB))
            {
                throw new Exception("Could not swap plots on figure " + childA + " | " + childB);
            }
            _AllowTweens = true;

            OnLayoutUpdated();
        }



        /// <summary>
        /// Remove <paramref name="child"/> from the figure as a child (and any children of that child)
        /// </summary>
        /// <param name="child"></param>
        public void RemoveChild(SplitAreaTree<Viz> child)
        {
            if (!_Tree.RemoveChild(child))
            {
                throw new Exception("Could not remove plot from figure " + child);
            }
            // The leaves are collected from the removed subtree, which still holds its children
            // after being detached, so every nested plot is unregistered.
            foreach (var c in child.GetAllLeaves().Select(i => i.Item).ToList())
            {
                _Chasers.Remove(c.Sync);
                UnregisterChild(c);
            }
            _AllowTweens = true;

            OnLayoutUpdated();
        }

        /// <summary>
        /// Replace <paramref name="remove"/> plot by <paramref name="add"/> plot in the figure (as a child (and any children of that child))
        /// </summary>
        /// <param name="remove"></param>
        /// <param name="add"></param>
        public void Replace(Viz remove, Viz add)
        {
            if (!_Tree.ReplaceChild(remove, add))
            {
                throw new Exception("Could not replace plot in figure " + remove);
            }

            // The new plot takes over the old plot's chaser, so it starts from the old rectangle
            // instead of appearing at once. If remove had no chaser yet, add gets one on the next layout pass.
            if (_Chasers.TryGetValue(remove.Sync, out var oldChaser))
            {
                _Chasers.Remove(remove.Sync);
                _Chasers.Add(add.Sync, oldChaser);
            }

            UnregisterChild(remove);
            RegisterChild(add);

            OnLayoutUpdated();
        }


        /// <summary>
        /// Resize <paramref name="prev"/> such that the boundary between it and the next plot is at <paramref name="size"/>
        /// proportion of the way through available space and all other plots scale proportionally
        /// </summary>
        /// <param name="prev"></param>
        /// <param name="size"></param>
        public void SetFractionalSizeOnBranch(Viz prev, double size)
        {
            // Reference equality on Viz: the plot must appear in exactly one leaf.
            var itemsFound = _Tree.GetAllLeaves().Where(i => i.Item == prev).ToList();
            if (itemsFound.Count != 1)
            {
                throw new Exception("Unable to find item: " + prev);
            }

            if (!_Tree.SetFractionalSizeOnBranch(itemsFound.Single(), size))
            {
                throw new Exception("Unable to set manual size for item: " + prev);
            }

            OnLayoutUpdated();
        }
        /// <summary>
        /// Hide and child <paramref name="child"/> from being displayed.  Its allocated space will be divided between other plots.
        /// </summary>
        /// <param name="child"></param>
        public void HideChild(SplitAreaTree<Viz> child)
        {
            if (!_Tree.ShowHideChild(child, true))
            {
                throw new Exception("Could not hide unknown child plot: " + child);
            }
            _AllowTweens = true;

            OnLayoutUpdated();
        }
        /// <summary>
        /// Un-Hide (previously hidden) child <paramref name="child"/> for being displayed.  Its allocated space will reduce the space available
        /// to displayed plots.
        /// </summary>
        /// <param name="child"></param>
        public void UnhideChild(SplitAreaTree<Viz> child)
        {
            if (!_Tree.ShowHideChild(child, false))
            {
                throw new Exception("Could not un-hide unknown child plot: " + child);
            }
            _AllowTweens = true;

            OnLayoutUpdated();
        }

        private void BorderDragging(MouseDragEventArgs m, SplitFigureBorder item)
        {
            // Drags are ignored while a layout animation is running, so the drag and the tween do
            // not both move the rectangles.
            if (_AllowTweens)
                return;

            // Drag state is captured at the start of the drag, and each event then adds the total
            // delta to that fixed start. This avoids drift from adding up increments.
            if (m.IsResetting)
            {
                _DragPrevMaxInitial = MaxOf(item.Prev.Area, !item.BoundaryIsHorizontal);
                // flip is false here, so the container's pixel Y follows the unflipped fractional
                // axis that the drag delta is measured along.
                _DragContArea = GetRectangle(item.Container.Area, false, _LastSize);
            }

            var newLoc = NewLocationOf(_DragContArea, m.DragStart, m.DragDelta, item.BoundaryIsHorizontal);

            _Tree.SetUpperEdgeTo(item.Prev, newLoc);

            OnLayoutUpdated();
        }

        double _DragPrevMaxInitial;

        Rectangle _DragContArea;

        /// <summary>
        /// Retrieve the layouts (rectangles on screen) where <see cref="Viz"/> in this figure should be drawn
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        protected override SyncRectangles GetSyncRectangles(Size size)
        {
            // Stored so that border drags can convert pixels to fractions using the latest figure
            // size.
            _LastSize = size;

            var targetLayouts = TargetLayouts(size);

            foreach (var kvp in targetLayouts)
            {
                var component = kvp.Key;
                var rect = kvp.Value;


                // A new component appears at its target at once. Only existing ones animate, and
                // only while _AllowTweens is set.
                if (!_Chasers.ContainsKey(component))
                {
                    _Chasers.Add(component, new RectTargetChaser(rect, _TweenTime));
                }
                else
                {
                    var chaser = _Chasers[component];

                    if (_AllowTweens)
                    {


                        if (rect != chaser.Target)
                        {
                            // Each tween step requests another layout pass, so the animation keeps
                            // advancing frame by frame.
                            chaser.SetTarget(rect, (r) => { OnLayoutUpdated(); }, () => { ChaserCompleted(chaser); });
                        }
                    }
                    else
                    {
                        // Outside animation, for example during a border drag or a resize, the
                        // chaser jumps directly to the new rectangle.
                        chaser.SetState(rect);
                    }
                }

                if (!_Chasers[component].IsComplete())
                    _Chasers[component].TryAdvanceTowardTarget();
            }

            if (_AllowTweens && _Chasers.Values.All(i => i.IsComplete()))
                _AllowTweens = false;

            var final = new OrderedDictionary<IPlotSyncBase, Rectangle>(targetLayouts.Select(i => new KeyValuePair<IPlotSyncBase, Rectangle>(i.Key, ToRect(_Chasers[i.Key].Current))));

            // The screen overlay is added last in TargetLayouts, so final.Keys.Last() always
            // refers to the overlay sync.
            var syncs = new SyncRectangles(final.ToDictionary(i => i.Key, i => i.Value), final.Select(i => i.Key).ToArray(), final.Keys.Last());

            return syncs;
        }

        private void ChaserCompleted(RectTargetChaser chaser)
        {
            var notCompleted = _Chasers.Values.Where(i => !i.IsComplete()).ToList();

            // Animation mode ends when the finishing chaser is the last one still running. It may
            // still report itself as incomplete during its own callback.
            if (notCompleted.Count == 0 || (notCompleted.Count == 1 && notCompleted.Single() == chaser))
            {
                _AllowTweens = false;
            }
        }

        private static Rectangle ToRect(RectangleF r)
        {
            return new Rectangle((int)r.X, (int)r.Y, (int)r.Width, (int)r.Height);
        }


        private OrderedDictionary<IPlotSyncBase, Rectangle> TargetLayouts(Size size)
        {
            var dic = _Tree.GetAllAreas();

            var syncAreaMapping = new OrderedDictionary<IPlotSyncBase, Rectangle>();

            foreach (var p in dic)
            {
                var viz = p.Key;
                var area = p.Value;
                syncAreaMapping.Add(viz.Sync, GetRectangle(area, false, size));
            }

            // Only branch nodes get draggers, because borders exist only between siblings.
            Overlay.UpdateScreenDraggers(_Tree.GetAllNodes().Where(i => !i.IsLeaf).ToList(), size);

            // add screen area
            syncAreaMapping.Add(Screen.Sync, new Rectangle(new Point(0, 0), size));

            return syncAreaMapping;
        }

        /// <summary>
        /// Convert a fractional <see cref="RectangularArea"/> <paramref name="scale"/> to an on screen <see cref="Rectangle"/> taking into account
        /// the total available pixels (in <paramref name="size"/>) and whether to invert the Y (flip=true=>y inverted)
        /// </summary>
        /// <param name="scale"></param>
        /// <param name="flip"> Should position of zoomAreas be flipped around the x-axis?</param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static Rectangle GetRectangle(RectangularArea scale, bool flip, Size size)
        {
            var sf = scale.ScaleTo(size);

            int y = (int)sf.Min.Y;

            if (flip)
            {
                var maxY = y + (int)sf.SideLengths.Y;
                // Flips from a bottom-up fractional Y to a top-down screen Y. A panel spanning
                // 0-0.25 on a 400 px height lands at y = 300.
                y = size.Height - maxY;
            }

            return Sanitize(new Rectangle((int)sf.Min.X, y, (int)sf.SideLengths.X, (int)sf.SideLengths.Y));
        }

        //OpenTK doesnt draw rectangles that have a zero size, make sure all plots are at least 1 pixel
        private static Rectangle Sanitize(Rectangle r)
        {
            if (r.Width <= 0 || r.Height <= 0)
            {
                return new Rectangle(r.X, r.Y, Math.Max(1, r.Width), Math.Max(1, r.Height));
            }
            else
            {
                return r;
            }
        }

        private double NewLocationOf(Rectangle cont, Vector2d dragStart, Vector2d dragDelta, bool borderHoriz)
        {
            double proportion;

            if (borderHoriz) // if the boundary is horizontal we drag in the Y direction
                proportion = dragDelta.Y / _LastSize.Height;
            else // or if the boundary is vertical we drag in the X direction
                proportion = dragDelta.X / _LastSize.Width;

            // The delta in pixels becomes a fraction of the whole figure. Dragging 100 px across an
            // 800 px figure adds 0.125 to the starting edge.
            return _DragPrevMaxInitial + proportion;
        }

        private double SizeOf(RectangularArea area, bool horiz)
        {
            if (horiz)
                return area.SideLengths.X;
            else
                return area.SideLengths.Y;
        }

        private double MaxOf(RectangularArea area, bool horiz)
        {
            if (horiz)
            {
                return area.Max.X;
            }
            else
            {
                return area.Max.Y;
            }
        }

        private double MinOf(Rectangle r, bool horiz)
        {
            if (horiz)
            {
                return r.X;
            }
            else
            {
                return r.Y;
            }
        }
    }

    /// <summary>
    /// Defines a point between 2 elements that could be rearranged in a tree
    /// </summary>
    public struct BorderNeighbors
    {
        /// <summary>
        /// A tree node
        /// </summary>
        public SplitAreaTree<Viz> Prev;

        /// <summary>
        /// A tree node
        /// </summary>
        public SplitAreaTree<Viz> Next;
        /// <summary>
        /// A tree node that contains both <see cref="Prev"/> and <see cref="Next"/> children
        /// </summary>
        public SplitAreaTree<Viz> Container;

        /// <summary>
        /// Create a new definition of a border marking the split between 2 siblings <paramref name="prev"/> and <paramref name="next"/>
        /// that has a common parent node <paramref name="container"/>
        /// </summary>
        /// <param name="prev"></param>
        /// <param name="next"></param>
        /// <param name="container"></param>
        public BorderNeighbors(SplitAreaTree<Viz> prev, SplitAreaTree<Viz> next, SplitAreaTree<Viz> container)
        {
            Prev = prev;
            Next = next;
            Container = container;
        }
    }
}
