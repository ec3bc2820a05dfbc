/*
 * Scrolls a list of screen items along one axis and shows only those inside a window of fixed
 * display length. Added items wait in a pending list and are placed off-screen. On the next
 * Synchronize or layout they move into the item list and into a sliding window that tracks each
 * item's length and offset. The wheel and the scroll bar both change the bar's content start.
 * UpdateShowingStack then re-places the visible items, redraws the edge shadows and clips the item
 * stage with a stencil. The scroll bar is added or removed depending on whether the total content
 * exceeds the display length.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ScreenScrollWindow1d:ScreenStage
    {
        readonly List<ScreenBase> _Items = new List<ScreenBase>();
        readonly List<ScreenBase> _PendingItems = new List<ScreenBase>();
        readonly List<ScreenBase> _PendingRemove = new List<ScreenBase>();

        readonly ScreenStage _ItemStage = new ScreenStage();
        readonly ScreenStage _ShadowStage = new ScreenStage();
        readonly ScrollBar _ScrollBar;
        readonly SlidingWindow1d<ScreenBase> _StackWindow;

        double _DisplayLength;

        bool _Horiz;

        public bool ShowShadow { get; private set; }

        double _MaxItemWidth;

        /// <summary>
        /// This is the width of the item column: the widest item seen, or the minimum width minus
        /// the bar thickness when that is larger.
        /// </summary>
        double ContentWidth => Math.Max(_MaxItemWidth, _MinSize.X - ScrollBar.Thickness);

        public ScreenScrollWindow1d(double displayLength, bool isHorizontal = false, bool showShadow = true, string name = "scroller") : base(name)
        {
            this._Horiz = isHorizontal;
            this.ShowShadow = showShadow;
            _DisplayLength = displayLength;
            _StackWindow = new SlidingWindow1d<ScreenBase>(displayLength);
            _ScrollBar = new ScrollBar(displayLength, 0, isHorizontal);
            _ScrollBar.ContentStartUpdateRequested += _ScrollBar_ContentStartUpdateRequested;

            // The items, shadows and bar all start at the origin. UpdateForNewSize later moves the
            // bar beside the content.
            this.PlaceChildLiteral(_ItemStage, ScrollExtensions.ScrollMethods.Tr(new Vector2d(0, 0), _Horiz), AlignmentType.Low, AlignmentType.Low);
            this.PlaceChildLiteral(_ShadowStage, ScrollExtensions.ScrollMethods.Tr(new Vector2d(0, 0), _Horiz), AlignmentType.Low, AlignmentType.Low);
            this.PlaceChildLiteral(_ScrollBar, ScrollExtensions.ScrollMethods.Tr(new Vector2d(0, 0), _Horiz), AlignmentType.Low, AlignmentType.Low);

            this.Actions.MouseWheelReceived += (e) =>
            {
                // A positive wheel delta scrolls toward the start.
                Scroll(e.Delta > 0);
            };
        }

        public void AddItems(List<ScreenBase> items)
        {
            DoAtSync(() =>
            {
                foreach (var i in items)
                {
                    AddPendingItem(i);
                }
            });
        }

        public void AddItem(ScreenBase item)
        {
            DoAtSync(() =>
            {
                AddPendingItem(item);
            });
        }

        private void AddPendingItem(ScreenBase item)
        {
            this._PendingItems.Add(item);
            // The item stays off-screen until HandlePendingItems puts it in the sliding window and
            // UpdateShowingStack positions it.
            this._ItemStage.PlaceChild(item, Placement.OffScreen());
            this.OnContentSizeUpdated();
        }

        private void _ScrollBar_ContentStartUpdateRequested(double start)
        {
            DoAtSync(() =>
            {
                _ScrollBar.ContentStart = start;
                UpdateShowingStack();
            });
        }

        public void Scroll(bool up)
        {
            // Each wheel step moves 20 units, clamped to the valid range. From a start of 10,
            // scrolling up gives -10, which is clamped to 0.
            var ns = _ScrollBar.ContentStart + (up ? -20 : 20);
            ns = VectorExtensions.Clamp(ns, 0, _ScrollBar.MaxContentStart);
            DoAtSync(() =>
            {
                _ScrollBar.ContentStart = ns;
                UpdateShowingStack();
            });
        }

        public override void Synchronize()
        {
            lock (_Baton)
            {
                base.Synchronize();

                // When items have arrived, they are merged, the stage is marked out of sync, and
                // it is synchronized again so the new layout takes effect in this same pass.
                if (_PendingItems.Any())
                {
                    HandlePendingItems();
                    IsOutOfSync = true;
                    base.Synchronize();
                }
            }
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            lock (_Baton)
            {
                // Pending items are merged here as well, so layout does not run while items are
                // still waiting.
                HandlePendingItems();
                SetStencilOnItemContainer();
                base.LayoutAndSerialize(baseLayer, location, size);
            }
        }

        private void ResizeItem(ScreenBase item)
        {
            DoAtSync(() =>
            {
                var oldSize = item.ContentSize();

                var displayLength = _StackWindow.LengthOfItem(item);
                var newDisplayLength = ScrollExtensions.ScrollMethods.Pri(oldSize, _Horiz);
                // Nothing changes when the new length equals the one the window already holds.
                if (displayLength == newDisplayLength)
                {
                    return;
                }

                _StackWindow.ResizeItem(item, ScrollExtensions.ScrollMethods.Pri(oldSize, _Horiz));
                // The maximum width only grows; a shrinking item leaves it as it is.
                if (ScrollExtensions.ScrollMethods.Sec(oldSize, _Horiz) > _MaxItemWidth)
                {
                    _MaxItemWidth = ScrollExtensions.ScrollMethods.Sec(oldSize, _Horiz);
                }
                // The bar's content length follows the window's end position, so its range matches
                // the items.
                _ScrollBar.ContentLength = _StackWindow.MaxEndPos;

                UpdateForNewSize();
            });
        }

        private void UpdateForNewSize()
        {
            UpdateShowingStack();

            // The bar is needed only when the content is longer than the display, for example 300
            // units of items in a 200-unit window.
            var needScroll = _ScrollBar.ContentLength > _DisplayLength;

            // Without a bar, items also take the bar's thickness as extra width.
            var itemWidth = needScroll ? ContentWidth : ContentWidth + ScrollBar.Thickness;
            foreach (var i in _Items)
            {
                if (i is ScreenCanvas)
                {
                    (i as ScreenCanvas).SetMinWidth(itemWidth);
                }
            }

            if (!needScroll)
            {
                if (ContainsChild(_ScrollBar))
                {
                    RemoveChild(_ScrollBar);
                }
                return;
            }
            else if (needScroll)
            {
                if (!ContainsChild(_ScrollBar))
                {
                    AddChildToTree(_ScrollBar);
                }
                
                // The bar sits just past the content column.
                UpdatePlacement(_ScrollBar,
                    Placement.Literal(ScrollExtensions.ScrollMethods.Tr(new Vector2d(ContentWidth, 0), _Horiz), AlignmentType.Low, AlignmentType.Low));
            }
        }

        private void HandlePendingItems()
        {
            if (!_PendingItems.Any() && !_PendingRemove.Any())
            {
                return;
            }

            var itemsToAdd = _PendingItems.Except(_PendingRemove).ToArray();

            foreach (var item in _PendingItems)
            {
                _Items.Add(item);
                var size = item.ContentSize();
                _StackWindow.AddItem(item, ScrollExtensions.ScrollMethods.Pri(size, _Horiz));
                if (ScrollExtensions.ScrollMethods.Sec(size, _Horiz) > _MaxItemWidth)
                {
                    _MaxItemWidth = ScrollExtensions.ScrollMethods.Sec(size, _Horiz);
                }

                _ScrollBar.ContentLength = _StackWindow.MaxEndPos;

                // Later size changes of each item feed into ResizeItem, which updates that item's
                // length in the window.
                item.ContentSizeUpdated += () =>
                {
                    ResizeItem(item);
                };

            }
            foreach (var item in _PendingRemove)
            {
                _Items.Remove(item);
            }

            UpdateForNewSize();

            // Both lists are cleared only after the merge, so a repeat call returns early.
            _PendingItems.Clear();
            _PendingRemove.Clear();
        }

        void UpdateShowingStack()
        {
            lock (this._Baton)
            {
                // Keys index into _Items, which is filled in the same loop and order as the
                // window. Values are each item's offset.
                var visItems = _StackWindow.VisibleItems(_ScrollBar.ContentStart);

                // The shadow and stencil length is the display length, or less when the content is
                // shorter; 120 units of items in a 200-unit window gives 120.
                var displayLen = Math.Min(_DisplayLength, _StackWindow.MaxEndPos);
                var containerTotalWidth = ContentWidth + ScrollBar.Thickness;
                // The stage is rebuilt on every update, so items scrolled out of view are dropped.
                _ItemStage.ClearChildren();
                foreach (var vis in visItems)
                {
                    var item = _Items[vis.Key];
                    var place = vis.Value;
                    _ItemStage.PlaceChildLiteral(item, ScrollExtensions.ScrollMethods.Tr(new Vector2d(0, place), _Horiz), AlignmentType.Low, AlignmentType.Low);
                }

                if (ShowShadow)
                {
                    var b = Colors.Gray;
                    // Each quad pairs solid gray corners with near-transparent ones, which gives a
                    // gradient shadow along the edges.
                    var c = b.WithAlpha(.01);

                    _ShadowStage.ClearChildren();
                    _ShadowStage.PlaceChildLiteral(new Screen1Quad(ScrollExtensions.ScrollMethods.Tr(new Vector2d(containerTotalWidth - 10, 4), _Horiz), b, c, c, b, humanName: "quad1"),
                        ScrollExtensions.ScrollMethods.Tr(new Vector2d(10, displayLen), _Horiz), AlignmentType.Low, AlignmentType.Low);
                    _ShadowStage.PlaceChildLiteral(new Screen1Quad(ScrollExtensions.ScrollMethods.Tr(new Vector2d(4, displayLen - 2), _Horiz), b, b, c, c, humanName: "quad1"),
                        ScrollExtensions.ScrollMethods.Tr(new Vector2d(containerTotalWidth, 2), _Horiz), AlignmentType.Low, AlignmentType.Low);
                    _ShadowStage.PlaceChildLiteral(new Screen1Quad(ScrollExtensions.ScrollMethods.Tr(new Vector2d(4, 4), _Horiz), b, c, c, c, humanName: "quad1"),
                        ScrollExtensions.ScrollMethods.Tr(new Vector2d(containerTotalWidth, displayLen), _Horiz), AlignmentType.Low, AlignmentType.Low);

                }

                SetStencilOnItemContainer();

                this.OnSourceUpdatedInternally();
            }
        }

        public override Vector2d CalculateContentSize()
        {
            // The reported size is fixed by the display length rather than the content length,
            // which is why longer content has to scroll.
            return ScrollExtensions.ScrollMethods.Tr(new Vector2d(ContentWidth + ScrollBar.Thickness, _DisplayLength), _Horiz);
        }

        void SetStencilOnItemContainer()
        {
            var loc = _ItemStage.Location;
            // The stencil covers the item stage from its location for the displayed length and the
            // full cross size, which clips items scrolled past the edges.
            var len = Math.Min(_DisplayLength, _StackWindow.MaxEndPos);
            Vector2d size;
            if (_Horiz)
            {
                size = new Vector2d(len, ContentSize().Y);
            }
            else
            {
                size = new Vector2d(ContentSize().X, len);
            }
            _ItemStage.SetStencil(_Sync.View.Camera.MakeStencil(RectangularArea.FromMinAndSize(loc.X, loc.Y, size.X, size.Y)));
        }
    }
}
