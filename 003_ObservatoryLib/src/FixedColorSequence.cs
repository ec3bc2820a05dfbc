/*
 * Hands out colors from a fixed list in order: NextColor advances a locked counter and maps it
 * onto the list with wraparound, HasExhaustedColors reports once the counter reaches the list's
 * length, and Reset rewinds it.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
	/** A FixedColorSequence is an IColorSequence that gives a set of
	 * colors up to its cycle limit.
	 */
    public class FixedColorSequence : IColorSequence
    {
        private readonly List<Color> _Colors;

        private int _Index;
        private readonly object _Baton = new object();
        private int _MaxColors { get { return _Colors.Count; } }

		public static FixedColorSequence Standard()
		{
			return FromPalette(Palette.Standard());
		}

		public static FixedColorSequence FromPalette(Palette palette)
		{
            if (palette == null)
            {
                palette = Palette.Standard();
            }
			return new FixedColorSequence(new List<Color>
			    {palette.Blue, palette.Green, palette.Red, palette.Orange, palette.Purple, palette.Yellow, palette.Gray});
		}

        public FixedColorSequence(List<Color> colors)
        {
            _Colors = colors;
        }

        public Color NextColor()
        {
			lock (_Baton)
			{
				var ret = GetColorAtIndex(_Index);
				_Index += 1;
				return ret;
			}
        }

        public void Reset()
        {
			lock (_Baton)
			{
				_Index = 0;
			}
        }

        public Color GetColorAtIndex(int index)
        {
            // C# % keeps the sign, so with seven colors -1 stays -1 and the loop lifts it to 6,
            // while 9 becomes 2; an empty list makes % throw DivideByZeroException.
            index %= _MaxColors;
			while (index < 0)
			{
				index += _MaxColors;
			}
            return _Colors[index];
        }

        public bool HasExhaustedColors
        {
            get
			{
				lock(_Baton)
				{
                    return _Index >= _MaxColors;
				}
            }
        }
    }
}
