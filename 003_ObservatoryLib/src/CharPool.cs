/*
 * Recycles ScreenChar objects per character so callers can reuse glyphs instead of building new
 * ones. Every char made here shares the pool's height, colors and up vector. GetChar hands out a
 * released instance for that character when one is waiting, otherwise a new one; Unuse pushes an
 * instance back onto its character's stack and parks it at (-1000, -1000). Both methods take the
 * same lock, so they can be called from different threads.
 */
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public class CharPool
    {
        private object _Baton = new object();
        // Keyed by char
        private Dictionary<char, Stack<ScreenChar>> _Pools = new Dictionary<char, Stack<ScreenChar>>();

        public readonly double Height;
        public readonly Color? ForeColor;
        public readonly Color? BackColor;
        public readonly Vector2d? Up;

        public CharPool(double height, Color? foreColor, Color? backColor, Vector2d? up)
        {
            Height = height;
            ForeColor = foreColor;
            BackColor = backColor;
            Up = up;
        }

        public ScreenChar GetChar(char c, out bool recycled)
        {
            lock (_Baton)
            {
                recycled = false;
                if (!_Pools.ContainsKey(c))
                {
                    _Pools.Add(c, new Stack<ScreenChar>());
                }
                if (_Pools[c].Any())
                {
                    // Tells the caller this instance was used before, so it may still carry state
                    // set on it earlier.
                    recycled = true;
                    return _Pools[c].Pop();
                }
                return new ScreenChar(c, Height, Up, ForeColor, BackColor);
            }
        }

        /// <summary>
        /// Only call this if you are done with the char! Otherwise, you will have trouble re-acquiring it.
        /// </summary>
        public void Unuse(ScreenChar item)
        {
            lock (_Baton)
            {
                if (!_Pools.ContainsKey(item.Char))
                {
                    _Pools.Add(item.Char, new Stack<ScreenChar>());
                }
                _Pools[item.Char].Push(item);
                item.SetUpperLeftAbsolute(new Vector2d(-1000, -1000));
                item.Synchronize();
            }
        }
    }
}
