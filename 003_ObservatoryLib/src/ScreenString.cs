/*
 * Lays out text as one ScreenChar child per character, along a stack that runs horizontally or,
 * for vertical text, flipped. Edits only change Text under a lock and then schedule
 * UpdateTextSyncTime through DoAtSync. That method compares Text with the text now shown, drops
 * the differing tail of children and builds the new tail, keeping the parallel start and end
 * offset lists in step. Characters come from an optional CharPool and go back to it when removed.
 * Layout reads the offsets to place and size each character, and the caret helpers turn indexes
 * into offsets and back.
 */
using ObservatoryLib.Drawing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObservatoryLib
{
    public class ScreenString : ScreenStackPanel
    {
        public const double DefaultFontSize = 16;
        /// <summary>
        /// The width is the sum of each character's width at the given height; null or empty text
        /// gives 0.
        /// </summary>
        public static double MeasureString(string text, double height)
        {
            if (text == null) { return 0; }
            double width = 0;
            for (int i = 0; i < text.Length; i++)
            {
                width += CharBitmapSource.MeasureWidth(text[i], height);
            }
            return width;
        }

        #region Data members

        /// <summary>
        /// Text currently shown by the children. UpdateTextSyncTime diffs Text against this value
        /// and sets it once the children match.
        /// </summary>
        string _InitialText;
        double _FontSize;

        #region Color members
        /// <summary>
        /// For horizontal text the directions are up (0,-1) and right (+1,0); for vertical text
        /// they are (-1,0) and (0,+1).
        /// </summary>
        readonly Vector2d _Up;
        readonly Vector2d _Right;
        CharPool _Pool;
        /// <summary>
        /// The desired text, changed by the edit methods under _UpdateTextBaton. It can run ahead
        /// of the shown characters until the scheduled sync runs.
        /// </summary>
        public string Text
        {
            get; private set;
        }

        /// <summary>
        /// The defaults are opaque black for the foreground and fully transparent for the
        /// background, unless the constructor gets other non-empty colors.
        /// </summary>
        private Color _ForeColor = Color.FromArgb(255, 0, 0, 0);
        private Color _BackColor = Color.FromArgb(0, 0, 0, 0);
        public double FontSize
        {
            get { return _FontSize; }
        }
        public bool TextIsVertical { get; private set; }
        public Color ForeColor
        {
            get { return _ForeColor; }
        }
        public Color BackColor
        {
            get { return _BackColor; }
        }

        /// <summary>
        /// With a pool, the pool supplies the character. Otherwise a new one is built from this
        /// string's font size, up direction and current colors.
        /// </summary>
        private ScreenChar GetChar(char c, out bool recycled)
        {
            recycled = false;
            ScreenChar r;
            if (_Pool != null)
            {
                r = _Pool.GetChar(c, out recycled);
            }
            else
            {
                r = new ScreenChar(c, FontSize, _Up, _ForeColor, _BackColor);
            }

            return r;
        }

        /// <summary>
        /// A pooled character is handed back to the pool and removed from _Children directly. An
        /// unpooled one goes through RemoveScreenChild instead.
        /// </summary>
        private void UnUseChar(ScreenChar item)
        {
            if (_Pool != null)
            {
                _Pool.Unuse(item);
                _Children.Remove(item);
            }
            else
            {
                RemoveScreenChild(item);
            }
        }

        #endregion

        /// <summary>
        /// Cumulative offsets of each shown character along the text direction, where index i
        /// matches child i. For example, widths 8 and 6 give starts [0, 8] and ends [8, 14].
        /// </summary>
        List<double> _PositionStart = new List<double>();
        List<double> _PositionEnd = new List<double>();

        object _UpdateTextBaton = new object();
        SyncActionToken _UpdateTextToken = new SyncActionToken(null);
        #endregion
        public ScreenString(string text, double fontSize = DefaultFontSize, bool isVertical = false, Color? foreColor = null, Color? backColor = null, CharPool pool = null) : base("ScrStr: "+text, AlignmentType.Low, AlignmentType.Stretch)
        {
            // Shown and desired text both start empty and the characters are then appended, so the
            // first sync builds every child from nothing.
            if (text == null) { text = ""; }
            _Pool = pool;
            IsHorizontal = !isVertical;

            TextIsVertical = isVertical;
            _Up = TextIsVertical ? new Vector2d(-1, 0) : new Vector2d(0, -1);
            _Right = TextIsVertical ? new Vector2d(0, +1) : new Vector2d(+1, 0);
            IsFlipped = isVertical;

            _InitialText = "";
            Text = "";
            _FontSize = fontSize;

            // Colors.Empty counts as no color, so the default is kept.
            if (foreColor.HasValue && foreColor.Value != Colors.Empty)
            {
                _ForeColor = foreColor.Value;
            }
            if (backColor.HasValue && backColor.Value != Colors.Empty)
            {
                _BackColor = backColor.Value;
            }

            List<char> chars = new List<char>();
            foreach (char c in text)
            {
                chars.Add(c);
            }
            AddChars(chars);
        }

        public void InsertChar(char c, int index)
        {
            // Every edit method follows the same pattern: change Text under the lock, then
            // schedule the sync. Indexes pass straight to string Insert or Substring, so here
            // index must lie in 0..length or those calls throw.
            lock (_UpdateTextBaton)
            {
                Text = Text.Insert(index, c.ToString());
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken, false);
        }
        public void InsertString(string s, int index)
        {
            lock (_UpdateTextBaton)
            {
                Text = Text.Insert(index, s);
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken);
        }
        public void RemoveChar(int index)
        {
            lock (_UpdateTextBaton)
            {
                string after = Text.Substring(index + 1, Text.Length - index - 1);
                Text = Text.Substring(0, index) + after;
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken);
        }
        public void RemoveCharRange(int start, int end)
        {
            // Both ends are inclusive. On "hello", start 1 and end 2 remove "el" and leave "hlo".
            lock (_UpdateTextBaton)
            {
                string after = Text.Substring(end + 1, Text.Length - end - 1);
                Text = Text.Substring(0, start) + after;
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken);
        }

        public void ReplaceText(string s)
        {
            lock (_UpdateTextBaton)
            {
                Text = s;
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken);
        }
        public void AddChars(List<char> ch)
        {
            lock (_UpdateTextBaton)
            {
                foreach (char c in ch)
                {
                    Text += c.ToString();
                }
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken);
        }

        public void AddChar(char c)
        {
            lock (_UpdateTextBaton)
            {
                Text += c.ToString();
            }
            DoAtSync(UpdateTextSyncTime, _UpdateTextToken);
        }

        private void AddCharNoLock(char c)
        {
            bool recyc;
            ScreenChar sc = GetChar(c, out recyc);

            // Characters are only ever appended at the end: the new start is the previous end,
            // which keeps the offsets cumulative.
            AddScreenChild(sc);

            double length = CharBitmapSource.MeasureWidth(c, FontSize);
            double last = _PositionEnd.Count == 0 ? 0 : _PositionEnd.Last();
            _PositionStart.Add(last);
            _PositionEnd.Add(last + length);
        }

        private void UpdateTextSyncTime()
        {
            string toShow;
            string showing;
            // The snapshot is taken under the lock, so edits arriving mid-sync are picked up by a
            // later sync.
            lock (_UpdateTextBaton)
            {
                toShow = Text;
                showing = _InitialText;
            }

            // firstDif ends as the length of the common prefix. Example: showing "cart" and
            // wanting "cat" gives 2, so the last 2 shown characters ("rt") are removed and "t" is
            // added.
            int minsize = Math.Min(toShow.Length, showing.Length);
            int firstDif = 0;
            for (int i = 0; i < minsize; i++)
            {
                if (toShow[i] != showing[i]) { break; }
                firstDif = i + 1;// only increment if not dif.
            }
            int numOutPresent = showing.Length - firstDif;
            int numOutDesired = toShow.Length - firstDif;
            double priorWidth = _PositionEnd.Count == 0 ? 0 : _PositionEnd.Last();
            RemoveLastNoLock(numOutPresent);
            List<char> toAdd = new List<char>();
            for (int i = firstDif; i < firstDif + numOutDesired; i++)
            {
                toAdd.Add(toShow[i]);
            }
            AddCharsNoLock(toAdd);
            double nextWidth = _PositionEnd.Count == 0 ? 0 : _PositionEnd.Last();
            // The content-size notification fires only when the total width actually changed.
            if (priorWidth != nextWidth)
            {
                OnContentSizeUpdated();
            }
            _InitialText = toShow;
        }

        private void AddCharsNoLock(List<char> ch)
        {
            foreach (char c in ch)
            {
                AddCharNoLock(c);
            }
        }
        private void RemoveLastNoLock(int n)
        {
            // Removes n entries from the ends of both offset lists. The last n children are taken
            // as a range before each is released, because releasing removes it from _Children.
            if (n == 0) { return; }
            _PositionStart.RemoveRange(_PositionStart.Count - n, n);
            _PositionEnd.RemoveRange(_PositionEnd.Count - n, n);
            foreach (ScreenBase eachChild in _Children.GetRange(_Children.Count - n, n))
            {
                UnUseChar(eachChild as ScreenChar);
            }
        }
        public void UpdateForeColor(Color color)
        {
            // Deferred through DoAtSync. The stored color is also used for characters built later
            // without a pool.
            DoAtSync(() =>
            {
                _ForeColor = color;
                foreach (ScreenChar child in _Children)
                {
                    child.UpdateForeColor(color);
                }
            });
        }

        public void UpdateBackColor(Color color)
        {
            DoAtSync(() =>
            {
                _BackColor = color;
                foreach (ScreenChar child in _Children)
                {
                    child.UpdateBackColor(color);
                }
            });
        }

        /// <summary>
        /// Measures from Text, not from the shown offsets. An index past the end clamps to the
        /// length, and zero or a negative index gives 0. With 10-wide characters, index 2 gives 20.
        /// </summary>
        public double PositionAtIndex(int index)
        {
            string text;
            lock (_UpdateTextBaton)
            {
                text = Text;
            }
            
            if (text.Length == 0) { return 0; }
            if (index > text.Length) { index = text.Length; }
            double pos = 0;
            for (int i = 0; i < index; i++)
            {
                pos += CharBitmapSource.MeasureWidth(text[i], FontSize);
            }
            return pos;
        }

        /// <summary>
        /// Returns the caret index whose boundary lies closest to position; a tie goes to the left
        /// boundary.
        /// </summary>
        public int NearestIndex(double position)
        {
            string text;
            lock (_UpdateTextBaton)
            {
                text = Text;
            }

            if (text.Length == 0) { return 0; }

            // logic: closer to left or right side than average.
            if (position <= 0) { return 0; }
            double pos = 0;
            for (int i = 0; i < text.Length; i++)
            {
                double prevpos = pos;
                pos += CharBitmapSource.MeasureWidth(text[i], FontSize);
                if(pos > position)
                {
                    // If the right edge of character i is nearer, this returns i + 1. Example with
                    // widths 10 and 10: position 17 gives 2, while position 12 gives 1.
                    if (pos - position < position - prevpos)
                    {
                        // closer to prev
                        return i + 1;
                    }
                    return i;
                }
            }

            // A position past the end of the text maps to the end.
            return text.Length;
        }

        public override void LayoutAndSerialize(int baseLayer, Vector2d location, Vector2d size)
        {
            List<double> pos;
            if (TextIsVertical)
            {
                double height = _PositionEnd.Count > 0 ? _PositionEnd.Last() : 0;
                // Vertical offsets count back from the total length, so the first character sits
                // farthest along _Right. Ends [8, 14] give positions [6, 0].
                pos = _PositionEnd.Select(i => height - i).ToList();
            }
            else
            {
                pos = _PositionStart;
            }
            // The sizes array is reused while the character count stays the same.
            if(sizes.Length != _PositionEnd.Count) { sizes = new double[_PositionEnd.Count]; }
            for (int i = 0; i < _PositionEnd.Count; i++)
            {
                sizes[i] = _PositionEnd[i] - _PositionStart[i];
            }

            if (!ShortCircuit(baseLayer, location, size))
            {

                // The loop is bounded by the shown text, whose length equals the child count after
                // a sync.
                for (int i = 0; i < _InitialText.Length; i++)
                {
                    _Children[i].LayoutAndSerialize(_Children[i].LayerAboveParent + baseLayer,
                        location + _Right * pos[i], ToSize(sizes[i]));
                }
            }
            // Location is stored and DoneSerializing runs even when ShortCircuit skipped the
            // children.
            Location = location;
            DoneSerializing(baseLayer, location, size);
        }

        private double[] sizes = new double[0];

        private Vector2d ToSize(double width)
        {
            if (TextIsVertical)
            {
                return new Vector2d(FontSize, width);
            }
            return new Vector2d(width, FontSize);
        }

        public override void RemoveFromSync()
        {
            lock (_Baton)
            {
                if (_Pool != null)
                {
                    // ToList takes a copy because UnUseChar removes from _Children while the loop
                    // runs. Pooled characters are returned before the base removal.
                    foreach(ScreenChar item in _Children.ToList())
                    {
                        UnUseChar(item);
                    }
                }
                base.RemoveFromSync();
            }

        }

        protected override void OnAliveFactorChanged(double factor)
        {
            DoAtSync(() =>
            {
                foreach (ScreenChar child in _Children.Select(i => i as ScreenChar))
                {
                    // Alpha becomes factor × 255, truncated, so 0.5 gives 127. RGB is kept, and
                    // _ForeColor itself is not changed.
                    child.UpdateForeColor(Color.FromArgb((int)(factor * 255), child.ForeColor.R, child.ForeColor.G, child.ForeColor.B));
                }
            });
        }

        public override string ToString()
        {
            // Reports the shown text, which may lag Text until the sync runs.
            return "String:" + (_InitialText.Length == 0 ? "[No text]" : _InitialText);
        }
    }
}
