/*
 * Holds four per-side values (left, top, right, bottom) for margins or padding. For doubles,
 * helpers sum opposite sides into a total width and height, add two boxes side by side, and read
 * the top-left offset.
 */
using System.Collections.Generic;


namespace ObservatoryLib
{
    /// <summary>
    /// LeftRight and TopBottom for margins / padding -- 
    /// four pixel values L, T, R, B
    /// </summary>
    public class LeftTopRightBottom<T>
    {
        public T Left;
        public T Top;
        public T Right;
        public T Bottom;

        public LeftTopRightBottom(T left, T top, T right, T bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public LeftTopRightBottom(T all) : this(all, all, all, all) { }

        /// <summary>
        /// Copies the four field values into a new box; for a reference type T the referenced
        /// objects are shared, not cloned.
        /// </summary>
        public LeftTopRightBottom(LeftTopRightBottom<T> other): this(other.Left, other.Top, other.Right, other.Bottom)
        {
        }

        public List<T> ToList()
        {
            return new List<T>() { Left, Top, Right, Bottom };
        }
    }

    public static class LeftRightTopBottomExtensions
    {
        /// <summary>
        /// Horizontal space the box takes, e.g. Left 4 and Right 6 give 10.
        /// </summary>
        public static double LeftRight(this LeftTopRightBottom<double> box)
        {
            return box.Left + box.Right;
        }
        public static double TopBottom(this LeftTopRightBottom<double> box)
        {
            return box.Top + box.Bottom;
        }

        public static LeftTopRightBottom<double> Add(this LeftTopRightBottom<double> a, LeftTopRightBottom<double> other)
        {
            return new LeftTopRightBottom<double>(
                a.Left + other.Left,
                a.Top + other.Top,
                a.Right + other.Right,
                a.Bottom + other.Bottom);
        }

        /// <summary>
        /// Total extra size as (Left+Right, Top+Bottom): a box (1, 2, 3, 4) gives (4, 6).
        /// </summary>
        public static Vector2d Size(this LeftTopRightBottom<double> box)
        {
            return new Vector2d(box.LeftRight(), box.TopBottom());
        }

        public static Vector2d TopLeft(this LeftTopRightBottom<double> box)
        {
            return new Vector2d(box.Left, box.Top);
        }

    }
}
