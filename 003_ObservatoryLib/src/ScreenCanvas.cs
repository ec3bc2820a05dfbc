using System;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    /// <summary>
    /// One content element inside a ScreenBorder. From the outside in: the margin, the border box
    /// (drawn by the ScreenBorder, its line inside the box), the padding, then the content. The
    /// content size is the content's plus margin and padding on each side, at least the minimum
    /// size: a label 40 wide and 16 high with margin and padding 4 is 56 by 32. A canvas given no
    /// border gets a transparent one. Clicks anywhere on the canvas raise Click.
    /// </summary>
    public class ScreenCanvas : ScreenBase
    {
        /// <summary>
        /// Margin and padding of a canvas that does not set its own.
        /// </summary>
        private const double DefaultSpacing = 2;

        protected LeftTopRightBottom<double> _Margin = new LeftTopRightBottom<double>(DefaultSpacing);
        protected LeftTopRightBottom<double> _Padding = new LeftTopRightBottom<double>(DefaultSpacing);
        private Vector2d _MinSize;

        private ScreenBase _Foreground;
        private ScreenBorder _Background;

        /// <summary>
        /// With content given, the canvas is built at once; subclasses pass none, build their
        /// content and then call Init.
        /// </summary>
        public ScreenCanvas(ScreenBase content = null, ScreenBorder border = null, string name = null)
            : base(name)
        {
            Actions.Click += m => Click?.Invoke(new ScreenClickEventArgs(m, this));
            if (content != null) Init(content, border);
        }

        /// <summary>
        /// Sets the content and the border (a transparent one when null).
        /// </summary>
        protected void Init(ScreenBase content, ScreenBorder border)
        {
            if (border == null) border = ScreenBorder.Transparent();
            _Background = border;
            border.WatchMouseStateOf(Actions);
            AddScreenChild(border, -1, 0);
            _Foreground = content;
            if (content != null) AddScreenChild(content, -1, border.ContentLayers);
        }

        public ScreenBase Foreground => _Foreground;
        public ScreenBorder Background => _Background;

        /// <summary>
        /// Replaces the content at the next sync.
        /// </summary>
        public void SetForeground(ScreenBase content)
        {
            DoAtSync(() =>
            {
                var old = _Foreground;
                if (old != null) RemoveScreenChild(old);
                _Foreground = content;
                AddScreenChild(content, -1, _Background == null ? 0 : _Background.ContentLayers);
            });
        }

        public LeftTopRightBottom<double> Margin => _Margin;
        public LeftTopRightBottom<double> Padding => _Padding;

        /// <summary>
        /// Space outside the border on every side.
        /// </summary>
        public virtual void SetMargin(double all)
        {
            _Margin = new LeftTopRightBottom<double>(all);
            OnContentSizeUpdated();
        }

        /// <summary>
        /// Space between the border box and the content on every side.
        /// </summary>
        public virtual void SetPadding(double all)
        {
            SetPadding(all, all, all, all);
        }

        public void SetPadding(double left, double top, double right, double bottom)
        {
            _Padding = new LeftTopRightBottom<double>(left, top, right, bottom);
            OnContentSizeUpdated();
        }

        public void SetMinSize(Vector2d size)
        {
            _MinSize = size;
            OnContentSizeUpdated();
        }

        public void SetMinWidth(double width)
        {
            SetMinSize(new Vector2d(width, _MinSize.Y));
        }

        /// <summary>
        /// Colours of the border line when idle, under the mouse and pressed.
        /// </summary>
        public void SetBorderColorSet(Color idle, Color direct, Color mouseDown)
        {
            _Background?.SetBorderColors(new TargetStateSet<Color>(idle, direct, mouseDown));
        }

        /// <summary>
        /// Raised when the canvas (any part of it) is clicked.
        /// </summary>
        public event Action<ScreenClickEventArgs> Click;

        public override Vector2d CalculateContentSize()
        {
            var content = _Foreground == null ? new Vector2d(0, 0) : _Foreground.ContentSize();
            return (content + _Margin.Size() + _Padding.Size()).ComponentWiseMax(_MinSize);
        }

        protected override void LayoutContent(int baseLayer, Vector2d location, Vector2d size)
        {
            var boxLocation = location + _Margin.TopLeft();
            var boxSize = (size - _Margin.Size()).ComponentWiseMax(new Vector2d(0, 0));
            var contentLocation = boxLocation + _Padding.TopLeft();
            var contentSize = (boxSize - _Padding.Size()).ComponentWiseMax(new Vector2d(0, 0));
            foreach (var c in ChildrenSnapshot())
            {
                if (c == _Background)
                {
                    c.LayoutAndSerialize(baseLayer + c.LayerAboveParent, boxLocation, boxSize);
                }
                else if (c == _Foreground)
                {
                    c.LayoutAndSerialize(baseLayer + c.LayerAboveParent, contentLocation, contentSize);
                }
                else
                {
                    // Anything else added to the canvas (a pop-up menu, say) covers the whole
                    // plot, as its callers place it in the plot's pixels (the legend's menu at the
                    // click, or off screen until then).
                    var area = _Sync.GetWindowArea(WindowAreaType.VizOnly);
                    c.LayoutAndSerialize(baseLayer + c.LayerAboveParent, area.Min, area.SideLengths);
                }
            }
        }
    }
}
