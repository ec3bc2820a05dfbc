/*
 * Supplies the library's named colors: nine base colors, each computed once when the class is
 * first used, from HSL values or RGB triples, plus bright, dark, light, pastel and faint shades
 * derived from them through ColorExtensions. The Palette factories read these members to build
 * their sets, and AllColors gathers the base colors and their shades into a fresh name-to-color
 * dictionary.
 */
using System.Collections.Generic;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    public static class Colors
    {
		// These base colors are defined in HSL with a strong, shared saturation
		// and similar luminosities, so that the distinct hues still look alike
		// in strength and brightness. Gray is the exception with almost no saturation.
		public static readonly Color Blue = ColorExtensions.FromHSL(204, 0.8, 0.35);
		public static readonly Color Green = ColorExtensions.FromHSL(116, 0.8, 0.35);
		public static readonly Color Red = ColorExtensions.FromHSL(359, 0.8, 0.4);
		public static readonly Color Orange = ColorExtensions.FromHSL(35, 0.8, 0.4);
		public static readonly Color Purple = ColorExtensions.FromHSL(275, 0.8, 0.4);
		public static readonly Color Yellow = ColorExtensions.FromHSL(55, 0.8, 0.5);
		/// <summary>
		/// Gray reuses Blue's hue of 204, so its small saturation of 0.02 tints it faintly toward
		/// that hue.
		/// </summary>
		public static readonly Color Gray = ColorExtensions.FromHSL(204, 0.02, 0.5);
		/// <summary>
		/// White and Black come from FromArgb triples rather than HSL, so they sit outside the
		/// shared saturation scheme; they have no shades, and every Palette factory uses them
		/// unchanged.
		/// </summary>
		public static readonly Color White = Color.FromArgb(250, 250, 255);
		public static readonly Color Black = Color.FromArgb(0, 0, 5);

        /* NONCONST COLORS
		 *
		 *
		 *
		 *
		 *
		 * */
        public static Color BrightBlue { get { return Blue.MakeBright(0.2); } }
        /// <summary>
        /// Each shade is a getter, so it is recomputed from its base field on every read instead of
        /// being stored.
        /// </summary>
        public static Color BrightGreen { get { return Green.MakeBright(0.2); } }
        public static Color BrightRed { get { return Red.MakeBright(0.2); } }
        public static Color BrightOrange { get { return Orange.MakeBright(0.2); } }
        public static Color BrightPurple { get { return Purple.MakeBright(0.2); } }
        public static Color BrightYellow { get { return Yellow.MakeBright(0.2); } }
        /// <summary>
        /// BrightGray uses ModulateLuminosity rather than MakeBright like the other bright shades,
        /// so it does not follow MakeBright's handling of the 0.2 argument.
        /// </summary>
        public static Color BrightGray { get { return Gray.ModulateLuminosity(0.2); } }

        public static Color DarkBlue { get { return Blue.MakeDark(); } }
        public static Color DarkGreen { get { return Green.MakeDark(); } }
        public static Color DarkRed { get { return Red.MakeDark(); } }
        public static Color DarkOrange { get { return Orange.MakeDark(); } }
        public static Color DarkPurple { get { return Purple.MakeDark(); } }
        public static Color DarkYellow { get { return Yellow.MakeDark(); } }
        public static Color DarkGray { get { return Gray.MakeDark(); } }

        public static Color LightBlue { get { return Blue.MakeLight(); } }
        public static Color LightGreen { get { return Green.MakeLight(); } }
        public static Color LightRed { get { return Red.MakeLight(); } }
        public static Color LightOrange { get { return Orange.MakeLight(); } }
        public static Color LightPurple { get { return Purple.MakeLight(); } }
        public static Color LightYellow { get { return Yellow.MakeLight(); } }
        public static Color LightGray { get { return Gray.MakeLight(); } }

        public static Color PastelBlue { get { return Blue.MakePastel(); } }
        public static Color PastelGreen { get { return Green.MakePastel(); } }
        public static Color PastelRed { get { return Red.MakePastel(); } }
        public static Color PastelOrange { get { return Orange.MakePastel(); } }
        public static Color PastelPurple { get { return Purple.MakePastel(); } }
        public static Color PastelYellow { get { return Yellow.MakePastel(); } }
        /// <summary>
        /// PastelGray never reads Gray; it comes from the parameterless MakePastelGray, so a change
        /// to Gray leaves this shade as it was.
        /// </summary>
        public static Color PastelGray { get { return ColorExtensions.MakePastelGray(); } }

        public static Color FaintBlue { get { return Blue.MakeFaint(); } }
        public static Color FaintGreen { get { return Green.MakeFaint(); } }
        public static Color FaintRed { get { return Red.MakeFaint(); } }
        public static Color FaintOrange { get { return Orange.MakeFaint(); } }
        public static Color FaintPurple { get { return Purple.MakeFaint(); } }
        public static Color FaintYellow { get { return Yellow.MakeFaint(); } }
        public static Color FaintGray { get { return Gray.MakeFaint(); } }

        // Known nonconst colors
        public static Color Transparent { get { return new Color(0, 0, 0, 0); } }
        /// <summary>
        /// Transparent and Empty are built from the same four zeros, and each read constructs a new
        /// value.
        /// </summary>
        public static Color Empty { get { return new Color(0, 0, 0, 0); } }

        public static Color HotPink { get { return new Color(255, 255, 105, 180); } }
        public static Color Salmon { get { return new Color(255, 250, 128, 114); } }

        /// <summary>
        /// Builds a new dictionary on every call, so changing the returned dictionary does not
        /// affect Colors. It holds 44 entries: the nine base colors, then seven for each of the
        /// five shade families. Transparent, Empty, HotPink and Salmon are left out.
        /// </summary>
        public static Dictionary<string, Color> AllColors()
        {
            // Keys repeat the member names; any new entry needs a unique key, because a duplicate
            // in a collection initializer makes Add throw ArgumentException each time AllColors
            // runs.
            return new Dictionary<string, Color>
            {
                { "Blue", Blue }, { "Green", Green }, { "Red", Red }, { "Orange", Orange }, { "Purple", Purple }, { "Yellow", Yellow }, { "Gray", Gray }, { "White", White }, { "Black", Black },
                { "BrightBlue", BrightBlue }, { "BrightGreen", BrightGreen }, { "BrightRed", BrightRed }, { "BrightOrange", BrightOrange }, { "BrightPurple", BrightPurple }, { "BrightYellow", BrightYellow }, { "BrightGray", BrightGray },
                { "DarkBlue", DarkBlue }, { "DarkGreen", DarkGreen }, { "DarkRed", DarkRed }, { "DarkOrange", DarkOrange }, { "DarkPurple", DarkPurple }, { "DarkYellow", DarkYellow }, { "DarkGray", DarkGray },
                { "LightBlue", LightBlue }, { "LightGreen", LightGreen }, { "LightRed", LightRed }, { "LightOrange", LightOrange }, { "LightPurple", LightPurple }, { "LightYellow", LightYellow }, { "LightGray", LightGray },
                { "PastelBlue", PastelBlue }, { "PastelGreen", PastelGreen }, { "PastelRed", PastelRed }, { "PastelOrange", PastelOrange }, { "PastelPurple", PastelPurple }, { "PastelYellow", PastelYellow }, { "PastelGray", PastelGray },
                { "FaintBlue", FaintBlue }, { "FaintGreen", FaintGreen }, { "FaintRed", FaintRed }, { "FaintOrange", FaintOrange }, { "FaintPurple", FaintPurple }, { "FaintYellow", FaintYellow }, { "FaintGray", FaintGray }
            };
        }
	}
}
