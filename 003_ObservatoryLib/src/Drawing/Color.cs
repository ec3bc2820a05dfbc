using System;

namespace ObservatoryLib.Drawing
{
    /// <summary>
    /// An ARGB colour of four bytes, the core's own counterpart of System.Drawing.Color; the named
    /// colours are in Colors.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public Color(int a, int r, int g, int b)
        {
            A = (byte)a;
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
        }

        public static Color FromArgb(int a, int r, int g, int b) { return new Color(a, r, g, b); }
        public static Color FromArgb(int r, int g, int b) { return new Color(255, r, g, b); }
        /// <summary>
        /// The base colour with its alpha replaced.
        /// </summary>
        public static Color FromArgb(int alpha, Color baseColor) { return new Color(alpha, baseColor.R, baseColor.G, baseColor.B); }

        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }

        public bool Equals(Color other) { return A == other.A && R == other.R && G == other.G && B == other.B; }
        public override bool Equals(object obj) { return obj is Color c && Equals(c); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public override string ToString() { return "Color [A=" + A + ", R=" + R + ", G=" + G + ", B=" + B + "]"; }
    }
}
