/*
 * Lays out items of given lengths end to end along one axis. It answers which items fall inside a
 * window of set display length that starts at a scroll offset, and which item lies under a point
 * in that window. SlidingWindow2d pairs one axis for column widths with one for row heights and
 * addresses rows and columns by index. Items are only appended or resized, so positions stay
 * contiguous from 0, each start equal to the previous end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class SlidingWindow1d<T>
    {
        private double _DisplayLength;

        private class ItemPos
        {
            public double StartPos;
            public double EndPos;

            public double Length { get { return EndPos - StartPos; } }

            public ItemPos(double startPos, double endPos)
            {
                StartPos = startPos;
                EndPos = endPos;
            }
        }

        /// <summary>
        /// Unknown items have length 0; an index out of range in the overload below throws from the
        /// list indexer.
        /// </summary>
        public double LengthOfItem(T item)
        {
            if (!_Order.ContainsKey(item)) return 0;
            return LengthOfItem(_Order[item]);
        }
        public double LengthOfItem(int index)
        {
            return _Items[index].EndPos - _Items[index].StartPos;
        }
        public double MaxEndPos
        {
            get
            {
                if (_Items.Count == 0) return 0;
                return _Items.Last().EndPos;
            }
        }

        private List<ItemPos> _Items = new List<ItemPos>();
        /// <summary>
        /// Maps item id to its index in _Items; adding the same id twice throws from
        /// Dictionary.Add.
        /// </summary>
        private Dictionary<T,int> _Order = new Dictionary<T, int>();

        public SlidingWindow1d(double displayLength)
        {
            _DisplayLength= displayLength;
        }

        public void UpdateDisplayLength(double displayLength)
        {
            _DisplayLength = displayLength;
        }

        /// <summary>
        /// Appends after the current last item, e.g. lengths 10 then 5 give spans [0,10] and
        /// [10,15].
        /// </summary>
        public void AddItem(T id, double length)
        {
            double start;
            if (_Items.Count == 0)
            {
                start = 0;
            }
            else
            {
                start = _Items.Last().EndPos;
            }
            _Items.Add(new ItemPos(start, start + length));
            _Order.Add(id, _Items.Count - 1);
        }

        /// <summary>
        /// Sets the item's new length and shifts every later item by the change, keeping their
        /// lengths. With spans [0,10] and [10,15], resizing the first to 4 gives [0,4] and [4,9].
        /// Unknown ids are ignored.
        /// </summary>
        public void ResizeItem(T id, double length)
        {
            if (!_Order.ContainsKey(id)) return;
            var idx = _Order[id];
            var n = _Items.Count;

            _Items[idx].EndPos = _Items[idx].StartPos + length;

            var prev = _Items[idx].EndPos;
            for (var i = idx + 1; i < n; i++)
            {
                var l = _Items[i].Length;
                _Items[i].StartPos = prev;
                _Items[i].EndPos = prev + l;
                prev = _Items[i].EndPos;
            }
        }

        /// <summary>
        /// Returns each visible index with its start offset relative to windowStart, in item order.
        /// An item counts when its start or end lies in [windowStart, windowStart + display
        /// length], or when it spans the whole window, so the first entry can have a negative
        /// offset. With three items of 10, display 20 and windowStart 5, the result is 0→-5, 1→5,
        /// 2→15.
        /// </summary>
        public OrderedDictionary<int, double> VisibleItems(double windowStart)
        {
            var visible = new OrderedDictionary<int, double>();
            var windowEnd = windowStart + _DisplayLength;
            for (var i = 0; i < _Items.Count; i++)
            {
                var item = _Items[i];
                var A = item.StartPos >= windowStart && item.StartPos <= windowEnd;
                var B = item.EndPos >= windowStart && item.EndPos <= windowEnd;
                var C = item.StartPos < windowStart && item.EndPos > windowEnd;
                if (A | B | C)
                {
                    visible.Add(i, _Items[i].StartPos - windowStart);
                }
            }
            return visible;
        }

        /// <summary>
        /// Finds the first visible item whose offset is past the location and returns the index
        /// before it. In the example above, location 12 reaches item 2 (15 &gt; 12) and returns 1.
        /// If no offset is past it, the last visible index is returned while the location is within
        /// the display length, and -1 otherwise.
        /// </summary>
        public int IndexAtLocation(double windowStart, double windowRelative)
        {
            var visible = VisibleItems(windowStart);
            foreach (var i in visible.Keys)
            {
                if (visible[i] > windowRelative)
                {
                    return i - 1;
                }

            }
            if (windowRelative <= _DisplayLength && visible.Keys.Any())
            {
                // This means, "not found but on the End side of me, so the last one matched."
                return visible.Keys.Last();
            }
            return -1;
        }

    }

    public class SlidingWindow2d
    {
        SlidingWindow1d<Guid> _XWindow;
        SlidingWindow1d<Guid> _YWindow;

        /// <summary>
        /// Total content size as the end of the last column and the last row, 0 on an axis with no
        /// items.
        /// </summary>
        public Vector2d MaxContent { get { return new Vector2d(_XWindow.MaxEndPos, _YWindow.MaxEndPos); } }

        public SlidingWindow2d(Vector2d displaySize)
        {
            _XWindow = new SlidingWindow1d<Guid>(displaySize.X);
            _YWindow = new SlidingWindow1d<Guid>(displaySize.Y);
        }

        public void UpdateDisplaySize(Vector2d displaySize)
        {
            _XWindow.UpdateDisplayLength(displaySize.X);
            _YWindow.UpdateDisplayLength(displaySize.Y);
        }

        /// <summary>
        /// Columns and rows get fresh Guid ids, so afterward they can be reached only by index.
        /// </summary>
        public void AddColumn(double width)
        {
            _XWindow.AddItem(Guid.NewGuid(), width);
        }

        public void AddRow(double height)
        {
            _YWindow.AddItem(Guid.NewGuid(), height);
        }

        /// <param name="row">Index of a particular row</param>
        /// <returns>That row's height</returns>
        public double RowHeight(int row)
        {
            return _YWindow.LengthOfItem(row);
        }

        /// <param name="col">Index of a particular col</param>
        /// <returns>That column's width</returns>
        public double ColumnWidth(int col)
        {
            return _XWindow.LengthOfItem(col);
        }

        public RowColumnPositions VisibleRowColumns(Vector2d windowStart)
        {
            return new RowColumnPositions(
                _YWindow.VisibleItems(windowStart.Y),
                _XWindow.VisibleItems(windowStart.X));
        }

        public int RowIndexAtLocation(double windowStart, double windowRelativePixel)
        {
            return _YWindow.IndexAtLocation(windowStart, windowRelativePixel);
        }

        public int ColumnIndexAtLocation(double windowStart, double windowRelativePixel)
        {
            return _XWindow.IndexAtLocation(windowStart, windowRelativePixel);
        }

        /// <summary>
        /// Column index first, then row index; either can be -1, as IndexAtLocation returns.
        /// </summary>
        public IntPair CellIndexAtLocation(Vector2d windowStart, Vector2d windowRelative)
        {
            return new IntPair(
                ColumnIndexAtLocation(windowStart.X, windowRelative.X),
                RowIndexAtLocation(windowStart.Y, windowRelative.Y));
        }
    }



    /// <summary>
    /// Visible rows and columns from VisibleRowColumns, each mapping an index to its
    /// window-relative start.
    /// </summary>
    public class RowColumnPositions
    {
        public OrderedDictionary<int, double> Rows;
        public OrderedDictionary<int, double> Columns;
        public RowColumnPositions(OrderedDictionary<int, double> rows, OrderedDictionary<int, double> columns)
        {
            Rows = rows;
            Columns = columns;
        }
    }



    public struct Allocation
    {
        public Vector2d UpperLeft;
        public Vector2d Size;

        public Allocation(Vector2d upperLeft, Vector2d size)
        {
            UpperLeft = upperLeft;
            Size = size;
        }
    }
}
