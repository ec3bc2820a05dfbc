using System;
using System.Linq;

namespace ObservatoryLib
{
    /// <summary>
    /// Stacks its children in a column (top down) or, when IsHorizontal, in a row (left to right);
    /// IsFlipped runs them the other way. Its content size is the children's sizes summed along the
    /// stack and the largest across it. Given more room than that, the along alignment places the
    /// stack at the start, middle or end (Stretch shares the extra room among the children), and
    /// the across alignment places each child at the start, middle or end of the across size
    /// (Stretch gives each child the whole across size).
    /// </summary>
    public class ScreenStackPanel : ScreenBase
    {
        private AlignmentType _Along;
        private AlignmentType _Across;
        private bool _IsHorizontal;
        private bool _IsFlipped;

        public ScreenStackPanel(string name = null, AlignmentType alongAlignment = AlignmentType.Low, AlignmentType acrossAlignment = AlignmentType.Low)
            : base(name)
        {
            _Along = alongAlignment;
            _Across = acrossAlignment;
        }

        public bool IsHorizontal
        {
            get { return _IsHorizontal; }
            set
            {
                _IsHorizontal = value;
                OnContentSizeUpdated();
            }
        }

        /// <summary>
        /// Runs the stack from the far end: bottom up, or right to left.
        /// </summary>
        public bool IsFlipped
        {
            get { return _IsFlipped; }
            set
            {
                _IsFlipped = value;
                OnContentSizeUpdated();
            }
        }

        /// <summary>
        /// Appends the items to the stack, in order.
        /// </summary>
        public void AddToStack(params ScreenBase[] items)
        {
            foreach (var item in items)
            {
                AddScreenChild(item);
            }
        }

        public void UpdateAlignment(AlignmentType along, AlignmentType across)
        {
            _Along = along;
            _Across = across;
            OnContentSizeUpdated();
        }

        private double Along(Vector2d v) => _IsHorizontal ? v.X : v.Y;
        private double Across(Vector2d v) => _IsHorizontal ? v.Y : v.X;
        private Vector2d Make(double along, double across) => _IsHorizontal ? new Vector2d(along, across) : new Vector2d(across, along);

        public override Vector2d CalculateContentSize()
        {
            double along = 0;
            double across = 0;
            foreach (var c in ChildrenSnapshot())
            {
                var size = c.ContentSize();
                along += Along(size);
                across = Math.Max(across, Across(size));
            }
            return Make(along, across);
        }

        protected override void LayoutContent(int baseLayer, Vector2d location, Vector2d size)
        {
            var children = ChildrenSnapshot();
            if (_IsFlipped) children.Reverse();
            if (children.Count == 0) return;

            var sizes = children.Select(c => c.ContentSize()).ToList();
            var extra = Math.Max(0, Along(size) - sizes.Sum(s => Along(s)));
            double position = 0;
            double share = 0;
            switch (_Along)
            {
                case AlignmentType.Center: position = extra / 2; break;
                case AlignmentType.High: position = extra; break;
                case AlignmentType.Stretch: share = extra / children.Count; break;
            }

            var acrossSize = Across(size);
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                var length = Along(sizes[i]) + share;
                var thickness = Across(sizes[i]);
                double offset = 0;
                switch (_Across)
                {
                    case AlignmentType.Center: offset = (acrossSize - thickness) / 2; break;
                    case AlignmentType.High: offset = acrossSize - thickness; break;
                    case AlignmentType.Stretch: thickness = Math.Max(thickness, acrossSize); break;
                }
                child.LayoutAndSerialize(baseLayer + child.LayerAboveParent, location + Make(position, offset), Make(length, thickness));
                position += length;
            }
        }
    }
}
