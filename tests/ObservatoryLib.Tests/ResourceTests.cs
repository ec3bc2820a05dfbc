using System;
using System.Globalization;
using System.Threading;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// The built-in glyph atlas with its table, and the published colour-map tables.
    /// </summary>
    public class ResourceTests
    {
        /// <summary>
        /// Cuts the atlas the way the text renderer does (CharBitmapSource: table plus image) and
        /// looks for ink (a dark red channel, which the char shader turns into the text colour) in
        /// every printable ASCII cell. The table is first read under a culture whose decimal mark
        /// is ',', as on a German desktop. Needs the desktop backend: the atlas is decoded through
        /// the platform's bitmap factory.
        /// </summary>
        [Fact]
        public void EveryPrintableAsciiCharacterHasAnInkedCellInTheAtlas()
        {
            TestPlatform.EnsureInit();

            var culture = Thread.CurrentThread.CurrentCulture;
            CharBitmapSource source;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                source = new CharBitmapSource();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            Bitmap atlas = source.SourceBitmap;
            Assert.Equal(1024, atlas.Width);
            Assert.Equal(1024, atlas.Height);

            for (char c = '!'; c <= '~'; c++)
            {
                source.TexCoords(c, out Vector2d upperLeft, out Vector2d size);
                int x0 = (int)(upperLeft.X * 1024), y0 = (int)(upperLeft.Y * 1024);
                int x1 = (int)(x0 + size.X * 1024), y1 = (int)(y0 + size.Y * 1024);
                Assert.True(x1 > x0 && y1 > y0 && x1 <= 1024 && y1 <= 1024, $"cell of '{c}': {x0},{y0} to {x1},{y1}");

                bool inked = false;
                for (int y = y0; y < y1 && !inked; y++)
                    for (int x = x0; x < x1 && !inked; x++)
                        inked = atlas.GetPixel(x, y).R < 128;
                Assert.True(inked, $"no ink in the cell of '{c}'");
            }
        }

        /// <summary>
        /// Viridis runs from #440154 to #FDE725 (channels within 1: the map truncates to bytes).
        /// </summary>
        [Fact]
        public void ViridisEndsAtItsPublishedColours()
        {
            var map = new ColorMap(ColorMapType.Viridis);

            AssertNear(Color.FromArgb(0x44, 0x01, 0x54), map.GetColor(0));
            AssertNear(Color.FromArgb(0xFD, 0xE7, 0x25), map.GetColor(1));
        }

        private static void AssertNear(Color expected, Color actual)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= 1 && Math.Abs(expected.G - actual.G) <= 1 && Math.Abs(expected.B - actual.B) <= 1,
                $"expected {expected}, got {actual}");
        }
    }
}
