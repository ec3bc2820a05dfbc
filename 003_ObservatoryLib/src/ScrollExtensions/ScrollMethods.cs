/*
 * Extension helpers for code that scrolls along one main axis: when horizontal, Pri is X, Sec is Y
 * and Tr swaps them; otherwise Pri is Y and Sec is X.
 */
using ObservatoryLib.Diagnostics;
using ObservatoryLib.Forms;
using ObservatoryLib.Drawing;

namespace ObservatoryLib.ScrollExtensions
{
    public static class ScrollMethods
    {
        public static Vector2d Tr(this Vector2d v, bool isHorizontal) =>
            isHorizontal? new Vector2d(v.Y, v.X): v;
        public static double Pri(this Vector2d v, bool isHorizontal) =>
            isHorizontal? v.X: v.Y;
        public static double Sec(this Vector2d v, bool isHorizontal) =>
            isHorizontal? v.Y: v.X;
    }


}
