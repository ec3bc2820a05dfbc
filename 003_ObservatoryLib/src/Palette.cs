/*
 * Groups nine named colors into a mutable set and offers factories that fill it from one shade
 * family in Colors, each factory pairing that family with the same Colors.White and Colors.Black.
 * FixedColorSequence.FromPalette reads seven of these fields, and AllColors returns all nine.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
	public class Palette {
		public Color Blue;
		public Color Green;
		public Color Red;
		public Color Orange;
		public Color Purple;
		public Color Yellow;
		public Color Gray;
		public Color White;
		public Color Black;

		/// <summary>
		/// All nine parameters share one type, so arguments passed in the wrong order still compile
		/// and silently land in the wrong fields; the factories below follow the declared order.
		/// </summary>
		public Palette(Color blue, Color green, Color red, Color orange,
			Color purple, Color yellow, Color gray, Color white, Color black) {
			Blue = blue;
			Green = green;
			Red = red;
			Orange = orange;
			Purple = purple;
			Yellow = yellow;
			Gray = gray;
			White = white;
			Black = black;
		}

		public static Palette Standard() {
			return new Palette(
				Colors.Blue,
				Colors.Green,
				Colors.Red,
				Colors.Orange,
				Colors.Purple,
				Colors.Yellow,
				Colors.Gray,
				Colors.White,
				Colors.Black
			);
		}

		public static Palette Dark() {
			return new Palette(
				Colors.DarkBlue,
				Colors.DarkGreen,
				Colors.DarkRed,
				Colors.DarkOrange,
				Colors.DarkPurple,
				Colors.DarkYellow,
				Colors.DarkGray,
				Colors.White,
				Colors.Black
			);
		}

		public static Palette Bright() {
			return new Palette(
				Colors.BrightBlue,
				Colors.BrightGreen,
				Colors.BrightRed,
				Colors.BrightOrange,
				Colors.BrightPurple,
				Colors.BrightYellow,
				Colors.BrightGray,
				Colors.White,
				Colors.Black
			);
		}

		public static Palette Light() {
			return new Palette(
				Colors.LightBlue,
				Colors.LightGreen,
				Colors.LightRed,
				Colors.LightOrange,
				Colors.LightPurple,
				Colors.LightYellow,
				Colors.LightGray,
				Colors.White,
				Colors.Black
			);
		}

		public static Palette Pastel() {
			return new Palette(
				Colors.PastelBlue,
				Colors.PastelGreen,
				Colors.PastelRed,
				Colors.PastelOrange,
				Colors.PastelPurple,
				Colors.PastelYellow,
				Colors.PastelGray,
				Colors.White,
				Colors.Black
			);
		}

		public static Palette Faint() {
			return new Palette(
				Colors.FaintBlue,
				Colors.FaintGreen,
				Colors.FaintRed,
				Colors.FaintOrange,
				Colors.FaintPurple,
				Colors.FaintYellow,
				Colors.FaintGray,
				Colors.White,
				Colors.Black
			);
		}

		/// <summary>
		/// Returns a new list on each call in constructor order, with White and Black last;
		/// reassigning a field afterwards does not change a list already returned.
		/// </summary>
		public List<Color> AllColors() {
			return new List<Color> { Blue, Green, Red, Orange, Purple, Yellow, Gray, White, Black };
		}
	}
}
