using ObservatoryLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Used to manage layouts inside the Split Figure class.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SplitAreaTree<T>
    {
        /// <summary>
        /// What position and size should this item be off 0-1
        /// </summary>
        public RectangularArea Area;

        /// <summary>
        /// Could this item be null if its the root node
        /// </summary>
        public readonly T Item;

        // This class manages keeping track of the areas attached to the entire tree items

        /// <summary>
        /// Is this layout divided horizontally with min x -> max x (vs vertically)
        /// </summary>
        public bool Horizontal { get; private set; }

        /// <summary>
        /// Is this item being hidden by the user?
        /// </summary>
        public bool Hidden { get; private set; }

        private List<SplitAreaTree<T>> _Children = new List<SplitAreaTree<T>>();

        /// <summary>
        /// Retrieve list of children that this node is split into.
        /// This will be 2 or more in length unless this.IsLeaf.
        /// </summary>
        /// <returns></returns>
        public List<SplitAreaTree<T>> GetChildren() { return _Children.ToList(); }

        private List<double> _ManualSpaceAllocations = new List<double>();

        /// <summary>
        /// Smallest allowable fraction of free space allocated to any particular viz.
        /// </summary>
        public const double MinAllowedAllocationFraction = 0.03;

        /// <summary>
        /// Does this node contain no children (and therefore its <see cref="Item"/> must be non-null)
        /// </summary>
        public bool IsLeaf => _Children.Count == 0;

        /// <summary>
        /// Create a new node displaying <paramref name="item"/> + all of the items in <paramref name="item"/>
        /// on the area <paramref name="area"/>.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="area"></param>
        /// <param name="horizontal"> Should the child areas be arranged on a horizontal line (vs vertically) </param>
        public SplitAreaTree(T[] item, RectangularArea area, bool horizontal) : this(item[0], area, horizontal)
        {
            for (int i = 1; i < item.Length; i++)
            {
                AddChild(horizontal, item[i]);
            }
        }


        /// <summary>
        /// Create a new leaf node that displays <paramref name="item"/> on <paramref name="area"/>
        /// </summary>
        /// <param name="item"></param>
        /// <param name="area"></param>
        /// <param name="horizontal"></param>
        public SplitAreaTree(T item, RectangularArea area, bool horizontal)
        {
            Item = item;
            Area = area;
            Horizontal = horizontal;
        }

        /// <summary>
        /// Try to add <paramref name="items"/> as children (splitting) of <paramref name="child"/>
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="child"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        public bool SplitChild(bool horizontal, T child, params T[] items)
        {
            if (IsLeaf && child.Equals(Item))
            {
                AddChild(horizontal, items);
                return true;
            }
            else
            {
                foreach (var c in _Children)
                    if (c.SplitChild(horizontal, child, items))
                        return true;
                return false;
            }
        }
        /// <summary>
        /// Attempt to add any number of <paramref name="items"/> the this <see cref="SplitAreaTree{T}"/> as additional
        ///  children with areas allocated to them.
        /// Children are added in the order given by <paramref name="items"/>.
        /// </summary>
        /// <param name="horizontal"></param>
        /// <param name="items"></param>
        public void AddChild(bool horizontal, params T[] items)
        {
            // The split direction of the whole node is overwritten, so every existing child is
            // rearranged along the new axis as well.
            Horizontal = horizontal;
            if (IsLeaf)
            {
                // A leaf becomes a branch by moving its own item into the first child, so the
                // original plot keeps its place before the new items.
                _Children.Add(new SplitAreaTree<T>(Item, RectangularArea.UnitSquare(), horizontal));
            }
            foreach (var c in items)
            {
                _Children.Add(new SplitAreaTree<T>(c, RectangularArea.UnitSquare(), horizontal));
            }

            // Adding children discards any manual resizing: every child, old and new, gets an
            // equal share 1/n. For example, three children get 0.333 each.
            _ManualSpaceAllocations = _Children.Select(i => 1.0 / _Children.Count).ToList();

            UpdateArea(Area);
        }

        /// <summary>
        /// Returns True if <paramref name="item"/> was found and removed from the tree (space is redistributed evenly between existing plots)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool RemoveChild(T item)
        {
            // the index of the child to remove (-1 if not present in this level)
            SplitAreaTree<T> itemInChildren = null;
            int indexOfItemInChildren = -1;

            for (int i = 0; i < _Children.Count; i++)
            {
                var child = _Children[i];
                // Only leaves are matched, so a branch whose Item equals the target is searched
                // further down instead of being removed whole.
                if (child.IsLeaf && child.Item.Equals(item))
                {
                    itemInChildren = child;
                    indexOfItemInChildren = i;
                    break;
                }
            }

            if (itemInChildren != null)
            {
                _Children.Remove(itemInChildren);
                // Allocations are removed by the same index so that _ManualSpaceAllocations stays
                // parallel to _Children.
                _ManualSpaceAllocations.RemoveAt(indexOfItemInChildren);

                // DECAPITATOR
                if (_Children.Count == 1)
                {
                    var surv = _Children.Single().Item;

                    // if the only child is us then stop holding it, we are just a single plot now
                    if (surv.Equals(Item))
                    {
                        _Children.Clear();
                        _ManualSpaceAllocations.Clear();
                    }
                }

                UpdateArea(Area);
                return true;
            }
            else
            {
                foreach (var c in _Children) //recursively search the tree for an exact match as long as the node is a leaf node
                {
                    if (c.RemoveChild(item))
                        return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Returns True if the node <paramref name="item"/> was found and removed from the tree
        /// </summary>
        /// <param name="item"></param>
        public bool RemoveChild(SplitAreaTree<T> item)
        {
            var index = _Children.IndexOf(item);
            if (index == -1) //cant find the node object anywhere in here
            {
                // it might be a sub node, try really hard to recursively search the tree
                foreach (var c in _Children)
                {
                    if (c.RemoveChild(item))
                        return true;
                }
                return false;
            }

            _Children.Remove(item);
            _ManualSpaceAllocations.RemoveAt(index);

            // DECAPITATOR
            if (_Children.Count == 1)
            {
                var surv = _Children.Single().Item;

                // if the only child is us then stop holding it, we are just a single plot now
                if (surv.Equals(Item))
                {
                    _Children.Clear();
                    _ManualSpaceAllocations.Clear();
                }
            }

            UpdateArea(Area);
            return true;
        }

        /// <summary>
        /// Returns True if both <paramref name="itemA"/> and <paramref name="itemB"/> are present and its swap is successfully made
        /// </summary>
        /// <param name="itemA"></param>
        /// <param name="itemB"></param>
        /// <returns></returns>
        public bool SwapChildren(SplitAreaTree<T> itemA, SplitAreaTree<T> itemB)
        {
            int indexOfA = _Children.IndexOf(itemA);
            int indexOfB = _Children.IndexOf(itemB);
            if (indexOfA == -1)
            {
                // it might be a sub node, try really hard to recursively search the tree
                foreach (var c in _Children)
                {
                    if (c.SwapChildren(itemA, itemB))
                        return true;
                }
                return false;
            }

            if (indexOfB == -1)
                return false;

            // itemB must be a sibling of itemA under this same node.
            // Allocations stay at their indices, so the two panels take each other's sizes.
            _Children[indexOfA] = itemB;
            _Children[indexOfB] = itemA;
            UpdateArea(Area);
            return true;
        }

        /// <summary>
        /// Returns True if the plot <paramref name="remove"/> was found and replaced by plot <paramref name="add"/>
        /// </summary>
        /// <param name="remove"></param>
        /// <param name="add"></param>
        /// <returns></returns>
        public bool ReplaceChild(T remove, T add)
        {
            for (int i = 0; i < _Children.Count; i++)
            {
                var child = _Children[i];
                if (child.IsLeaf && child.Item.Equals(remove))
                {
                    // if we get here we hit the bottom of the tree
                    _Children[i] = new SplitAreaTree<T>(add, RectangularArea.UnitSquare(), Horizontal);
                    UpdateArea(Area);
                    return true;
                }
            }

            // it might be a sub node, try really hard to recursively search the tree
            foreach (var c in _Children)
            {
                if (c.ReplaceChild(remove, add))
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Returns True if the old tree node <paramref name="remove"/> was replace by the new tree node <paramref name="add"/>
        /// </summary>
        /// <param name="remove"></param>
        /// <param name="add"></param>
        /// <returns></returns>
        public bool ReplaceChild(SplitAreaTree<T> remove, SplitAreaTree<T> add)
        {
            var index = _Children.IndexOf(remove);
            if (index == -1)
            {
                foreach (var c in _Children) //try really hard to recursively search the tree, otherwise fail
                {
                    if (c.ReplaceChild(remove, add))
                        return true;
                }
                return false;
            }

            // Unlike the other edits this does not call UpdateArea, so the new node keeps whatever
            // Area it already had until the next layout pass.
            _Children[index] = add;
            return true;
        }

        /// <summary>
        /// Returns true if <paramref name="tree"/> had <see cref="Hidden"/> set to <paramref name="hide"/> (you would want to call
        /// <see cref="SplitFigure.HideChild(SplitAreaTree{Viz})"/> or <see cref="SplitFigure.UnhideChild(SplitAreaTree{Viz})"/> instead)
        /// </summary>
        /// <param name="tree"></param>
        /// <returns></returns>
        public bool ShowHideChild(SplitAreaTree<T> tree, bool hide)
        {
            // Reference equality: the node object itself is matched, not its item.
            if (this == tree)
            {
                Hidden = hide;
                return true;
            }
            else
            {
                foreach (var c in _Children)
                {
                    if (c.ShowHideChild(tree, hide))
                    {
                        // Each ancestor on the path recomputes its layout on the way back up, so
                        // the parent's visible sum leaves out the hidden child.
                        UpdateArea(Area);
                        return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Returns true if a child that starts on the axis (max x/max y axis for horizontal/vertical resp) is found
        /// and its axis is set to <paramref name="value"/> of the way through the available space (as relative size not absolute)
        /// (E.g. to split the screen in half you would do <see cref="SetFractionalSizeOnBranch(SplitAreaTree{Viz}, double)"/> with argument <paramref name="value"/> =0.5.
        /// Resizes the pair so that <paramref name="prev"/> has allocation <paramref name="value"/> and the next has allocation 1-<paramref name="value"/> and all other children have unchanged relative size
        /// </summary>
        public bool SetFractionalSizeOnBranch(SplitAreaTree<T> prev, double value)
        {
            var childIndex = _Children.IndexOf(prev);
            if (childIndex >= 0)
            {
                // Allocations are relative weights and need not sum to 1, so the new weight is
                // worked out from the others.
                var currentTotal = _ManualSpaceAllocations.Sum();

                var myAllocation = _ManualSpaceAllocations[childIndex];

                // Solves x / (x + rest) = value, where rest is the total of the other allocations.
                // With value 0.5 and rest 0.6, x = 0.6. Hidden siblings are still counted in rest
                // here, and value 1 divides by zero; UpdateArea then clamps the result.
                _ManualSpaceAllocations[childIndex] = value * (currentTotal - myAllocation) / (1-value);

                UpdateArea(Area);
                return true;
            }
            else
            {
                // might be a child sub block
                foreach (var c in _Children)
                {
                    if (c.SetFractionalSizeOnBranch(prev, value))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if a child that starts on the axis (max x/max y axis for horizontal/vertical resp) is found
        /// and its axis is set to <paramref name="absolute"/> coordinates.
        /// </summary>
        /// <param name="prev"></param>
        /// <param name="absolute"></param>
        /// <returns></returns>
        public bool SetUpperEdgeTo(SplitAreaTree<T> prev, double absolute)
        {
            var childIndex = _Children.IndexOf(prev);
            if (childIndex >= 0)
            {
                // Converts the absolute edge position into a 0-1 fraction along this node's split
                // axis.
                double percentSet = GetFractionOfSelf(absolute);

                // e.g. 0.7 ( such that .7 * space up to my right = new desired size)

                double sumBefore = 0;
                double sumAfter = 0;

                for (int i = 0; i < _Children.Count; i++)
                {
                    // don't consider items that are hidden
                    if (_Children[i].Hidden)
                        continue;

                    if (i <= childIndex)
                        sumBefore += _ManualSpaceAllocations[i];
                    else
                        sumAfter += _ManualSpaceAllocations[i];
                }

                // Scales the children up to and including the dragged one so that together they
                // fill percentSet of the node. The rest fill 1 - percentSet. For example, weights
                // 0.5|0.5 dragged to 0.7 give 0.7|0.3. If every child on one side is hidden, that
                // side's sum is zero.
                var scalarA = percentSet / sumBefore;
                var scalarB = (1 - percentSet) / sumAfter;

                for (int i = 0; i < _Children.Count; i++)
                {
                    // step up or down so that the sum of sums=1
                    if (i <= childIndex)
                    {
                        _ManualSpaceAllocations[i] *= scalarA;
                    }
                    else
                    {
                        _ManualSpaceAllocations[i] *= scalarB;
                    }
                }

                UpdateArea(Area);
                return true;
            }
            else
            {
                // might be a child sub block
                foreach (var c in _Children)
                {
                    if (c.SetUpperEdgeTo(prev, absolute))
                        return true;
                }

            }

            return false;
        }

        /// <summary>
        /// converts a coordinate plane value <paramref name="value"/> in to a percentage of the way through my overall size
        /// (on x if <see cref="Horizontal"/> is true or y if it is false)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private double GetFractionOfSelf(double value)
        {
            if (Horizontal)
                return (value - Area.Min.X) / Area.SideLengths.X;
            else
                return (value - Area.Min.Y) / Area.SideLengths.Y;
        }

        /// <summary>
        /// Resize all children using percentages as defined by <see cref="_ManualSpaceAllocations"/>
        /// </summary>
        /// <param name="area"></param>
        public void UpdateArea(RectangularArea area)
        {
            Area = area;

            double sum = 0;
            for (int i = 0; i < _ManualSpaceAllocations.Count; i++)
            {
                // Non-finite or too-small weights (for example from a drag past the far edge) are
                // raised to the floor, so every panel keeps a visible minimum share.
                if (!ObsMath.IsOK(_ManualSpaceAllocations[i]) || _ManualSpaceAllocations[i] < MinAllowedAllocationFraction)
                {
                    _ManualSpaceAllocations[i] = MinAllowedAllocationFraction;
                }

                // Hidden children still take part in clamping but are left out of the sum, so
                // visible panels share all of the axis.
                if (!_Children[i].Hidden)
                    sum += _ManualSpaceAllocations[i];
            }

            List<double> sizes = new List<double>();

            // Adjust such that the allocations scale properly and add up to 1 in total (on the axis of interest)
            double axisSize = Horizontal ? area.SideLengths.X : area.SideLengths.Y;

            for (int i = 0; i < _ManualSpaceAllocations.Count; i++)
            {
                if (_Children[i].Hidden)
                    sizes.Add(0);
                else
                    sizes.Add(_ManualSpaceAllocations[i] * (axisSize / sum));
            }

            // GetChildAreas returns one area per size, in order, so childAreas[i] matches
            // _Children[i].
            var childAreas = GetChildAreas(sizes, Area, Horizontal);
            for (int i = 0; i < _Children.Count; i++)
            {
                _Children[i].UpdateArea(childAreas[i]);
            }
        }

        /// <summary>
        /// Retrieve all items from this and all children of this
        /// </summary>
        /// <returns></returns>
        public Dictionary<T, RectangularArea> GetAllAreas()
        {
            // A hidden branch leaves out its whole subtree, although child nodes keep their own
            // Hidden flags.
            if (Hidden)
                return new Dictionary<T, RectangularArea>();

            if (IsLeaf)
                return new Dictionary<T, RectangularArea> { { Item, Area } };

            var dict = new Dictionary<T, RectangularArea>();

            foreach (SplitAreaTree<T> c in _Children)
            {
                if (!c.Hidden)
                    dict = dict.Concat(c.GetAllAreas()).ToDictionary();
            }

            return dict;
        }

        /// <summary>
        /// Retrieve all leaf nodes (including this if it is a leaf node)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SplitAreaTree<T>> GetAllLeaves()
        {
            if (IsLeaf)
                yield return this;

            foreach (var c in _Children)
            {
                foreach (var item in c.GetAllLeaves())
                    yield return item;
            }
        }

        /// <summary>
        /// Retrieve the <see cref="SplitAreaTree{T}"/> node that has <see cref="Item"/> equal to <paramref name="item"/> (or null if not found)
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public SplitAreaTree<T> GetLeaf(T item)
        {
            // Equals is called on Item, so a null Item on a leaf would throw here.
            if (IsLeaf && Item.Equals(item))
                return this;

            foreach (SplitAreaTree<T> c in _Children)
            {
                var r = c.GetLeaf(item);
                if (r != null)
                    return r;
            }

            return null;
        }

        /// <summary>
        /// Retrieve all tree nodes (non-leaf and leaf) in the tree starting from furthest most leaf first
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SplitAreaTree<T>> GetAllNodes()
        {
            // Post-order: children are yielded before their parent, so the deepest nodes come
            // first.
            foreach (var c in _Children)
            {
                foreach (var child in c.GetAllNodes())
                    yield return child;
            }
            yield return this;
        }

        /// <summary>
        /// Retrieve a set of areas that divide the total available <see cref="Area"/> up in to the sizes given by <paramref name="sizes"/>
        /// The areas will be divided by vertical lines if <paramref name="horiz"/> is true else they will be divided by horizontal lines.
        /// </summary>
        /// <param name="sizes"></param>
        /// <param name="area"></param>
        /// <param name="horiz"></param>
        /// <returns></returns>
        private static List<RectangularArea> GetChildAreas(List<double> sizes, RectangularArea area, bool horiz)
        {
            int count = sizes.Count;
            var size = area.Max;

            var areas = new List<RectangularArea>();

            double x = area.Min.X;
            double y = area.Min.Y;

            if (horiz)
            {
                for (int i = 0; i < count; i++)
                {
                    // The last area is snapped to the container's max edge, so rounding in the
                    // summed sizes never leaves a gap or an overflow.
                    var nx = i == count - 1 ? area.Max.X : (x + sizes[i]);
                    var ny = size.Y;

                    areas.Add(RectangularArea.FromMinMax(new Vector2d(x, y), new Vector2d(nx, ny)));
                    x = nx;
                }
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    var nx = size.X;
                    var ny = i == count - 1 ? area.Max.Y : (y + sizes[i]);

                    areas.Add(RectangularArea.FromMinMax(new Vector2d(x, y), new Vector2d(nx, ny)));
                    y = ny;
                }
            }
            return areas;
        }
    }
}
