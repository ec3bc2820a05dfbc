/*
 * Round-trips image files and polygon lists through their byte formats, checks that damaged files
 * are refused, and checks that phase correlation recovers a known wrapped shift.
 */
using System;
using System.Linq;
using ObservatoryLib;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// .obsim image files and phase correlation, and the polygon format written through
    /// BytePack.
    /// </summary>
    public class SerializationTests
    {
        [Fact]
        public void ObsImFileGivesBackTheSameImages()
        {
            var a = new DataImage(new double[] { 1, 2, 3, 4, 5, 6 }, 3, 2);
            // Extreme and negative values and each image's own width and height come back exactly.
            var b = new DataImage(new double[] { -0.5, double.MaxValue }, 1, 2);

            var back = DataImage.LoadFromObsImFile(DataImage.Package(new[] { a, b }));

            Assert.Equal(2, back.Length);
            Assert.Equal(new[] { 3, 2 }, new[] { back[0].Width, back[0].Height });
            Assert.Equal(a.Values, back[0].Values);
            Assert.Equal(new[] { 1, 2 }, new[] { back[1].Width, back[1].Height });
            Assert.Equal(b.Values, back[1].Values);
        }

        [Fact]
        public void CutOrCorruptObsImFilesAreRefused()
        {
            var bytes = DataImage.Package(new[] { new DataImage(new double[] { 1, 2, 3, 4 }, 2, 2) });

            // A file missing its last 5 bytes and a two-byte array both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => DataImage.LoadFromObsImFile(bytes.Take(bytes.Length - 5).ToArray()));
            Assert.Throws<ArgumentException>(() => DataImage.LoadFromObsImFile(new byte[] { 1, 2 }));
        }

        /// <summary>
        /// A shift to the left wraps round like the same shift given as a right one, and phase
        /// correlation finds it exactly.
        /// </summary>
        [Fact]
        public void PhaseCorrelationFindsACircularShift()
        {
            // A 32 × 32 Gaussian spot centred at column 10, row 12, with i % 32 as the column and
            // i / 32 as the row. Dividing the row term by 4 stretches the spot along y.
            var values = Enumerable.Range(0, 32 * 32).Select(i => Math.Exp(-(Math.Pow(i % 32 - 10, 2) + Math.Pow(i / 32 - 12, 2) / 4) / 8)).ToArray();
            var image = ComplexImage.FromReals(new DataImage(values, 32, 32));

            var left = ComplexImage.CircularRotate(image, -5, 1);
            // On a 32-wide image a shift of -5 lands where a shift of 27 does, since 32 - 5 = 27.
            Assert.Equal(ComplexImage.CircularRotate(image, 27, 1).Real.Values, left.Real.Values);
            var offset = ComplexImage.FindOffset(image, left);
            // FindOffset reports the shift as -5, the signed value, not as 27.
            Assert.Equal(-5, offset.X, 6);
            Assert.Equal(1, offset.Y, 6);
        }

        [Fact]
        public void PolygonsSharingVerticesRoundTrip()
        {
            var square = new Polygon(new Vector2d(0, 0), new Vector2d(1, 0), new Vector2d(1, 1), new Vector2d(0, 1));
            // The triangle reuses the square's vertices (1, 0) and (1, 1), so shared points must
            // come back in each polygon.
            var triangle = new Polygon(new Vector2d(1, 0), new Vector2d(2, 0), new Vector2d(1, 1));

            var bytes = new[] { square, triangle }.Serialize();
            var back = PolygonExtensions.Deserialize(BytePackage.BytePack.Read(bytes));

            Assert.Equal(2, back.Length);
            Assert.Equal(square.vertices, back[0].vertices);
            Assert.Equal(triangle.vertices, back[1].vertices);
        }
    }
}
