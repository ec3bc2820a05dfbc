using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Colour range on a shown plot; colour maps, colour sequences, moving averages and
    /// geometry, computed.
    /// </summary>
    public class ColorAndGeometryTests
    {
        /// <summary>
        /// The range follows the content until bounds are set, values outside it draw in the
        /// too-low and too-high colours, and a bound set back to null follows the content again.
        /// </summary>
        [Fact]
        public void ColourRangeFollowsContentOrBoundsAndMarksValuesOutsideIt()
        {
            TestPlatform.EnsureInit();
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 1, 2 }, new[] { 0.0, 0, 0 }, new[] { -3.0, 5, 20 }, new double?[] { 40, 40, 40 });
            using (var user = new InteractiveUiTests.User(plot, new Size(600, 400), "colour range"))
            {
                Assert.Equal(-3, plot.ColorRange.GetColorMin());
                Assert.Equal(20, plot.ColorRange.GetColorMax());

                plot.ColorRange.SetColorMinMax(0, 10);
                var low = plot.Camera.GetPixel(new Vector2d(0, 0));
                var high = plot.Camera.GetPixel(new Vector2d(2, 0));
                // The y axis, drawn over the plot's layers, runs through the centre of the point at x = 0.
                AssertNear(ColorMap.DefaultTooLow, user.PixelAt((int)low.X + 10, (int)low.Y));
                AssertNear(ColorMap.DefaultTooHigh, user.PixelAt((int)high.X, (int)high.Y));

                plot.ColorRange.SetColorMin(null);
                Assert.Equal(-3, plot.ColorRange.GetColorMin());
                Assert.Equal(10, plot.ColorRange.GetColorMax());
            }
        }

        static void AssertNear(Color expected, Color c)
        {
            Assert.True(Math.Abs(c.R - expected.R) + Math.Abs(c.G - expected.G) + Math.Abs(c.B - expected.B) < 30, "expected " + expected + " but got " + c);
        }

        /// <summary>
        /// Anchors may come in any order; between them colours blend, outside 0..1 and for NaN
        /// the map's special colours apply; fewer than two anchors, or one outside 0..1, throw.
        /// </summary>
        [Fact]
        public void ColorMapBuilderBlendsItsAnchorsAndRefusesTooFew()
        {
            var builder = new ColorMapBuilder();
            builder.AddAnchorPoint(1, Color.FromArgb(200, 200, 200));
            builder.AddAnchorPoint(0, Color.FromArgb(0, 0, 0));
            var map = builder.CreateMap();

            var quarter = map.GetColor(0.25);
            Assert.Equal(new[] { 50, 50, 50 }, new[] { (int)quarter.R, quarter.G, quarter.B });
            Assert.Equal(ColorMap.DefaultTooLow, map.GetColor(-0.1));
            Assert.Equal(ColorMap.DefaultTooHigh, map.GetColor(1.1));
            Assert.Equal(ColorMap.DefaultNaN, map.GetColor(double.NaN));

            var single = new ColorMapBuilder();
            single.AddAnchorPoint(0.5, Colors.Red);
            Assert.ThrowsAny<Exception>(() => single.CreateMap());
            Assert.ThrowsAny<Exception>(() => single.AddAnchorPoint(1.5, Colors.Red));
        }

        /// <summary>
        /// A plot's helper hands out the standard palette in order, then colours not used yet,
        /// and starts again after Reset.
        /// </summary>
        [Fact]
        public void ColorHelperGivesThePaletteThenUnusedColoursAndRestarts()
        {
            var helper = ColorHelper.Standard();
            var standard = Palette.Standard();
            Assert.Equal(standard.Blue, helper.NextColor());
            Assert.Equal(standard.Green, helper.NextColor());

            var given = new List<Color>();
            while (!helper.HasExhaustedColors)
                given.Add(helper.NextColor());
            var extra = Enumerable.Range(0, 20).Select(_ => helper.NextColor()).ToList();
            Assert.Empty(extra.Intersect(given));
            Assert.Equal(extra.Count, extra.Distinct().Count());

            helper.Reset();
            Assert.Equal(standard.Blue, helper.NextColor());
        }

        /// <summary>
        /// Each window averages the points inside it, and overlapping windows share points.
        /// </summary>
        [Fact]
        public void MovingAverageAveragesEachWindowIncludingOverlaps()
        {
            var raw = Enumerable.Range(0, 11).Select(i => new Vector2d(i, 2 * i)).ToArray();

            var touching = new MovingAverage(TrendType.AverageWithStdDev, WindowType.BoxCar, raw, 2, 2, 0, 10).Calculate();
            Assert.Equal(new double[] { 1, 3, 5, 7, 9 }, touching.Keys.OrderBy(k => k));
            Assert.Equal(3, touching[1].numberOfSamples);
            Assert.Equal(2, touching[3].numberOfSamples);
            Assert.Equal(7, touching[3].value.Value, 9);

            // The Gauss window weights x = 3 (the centre) by 1 and x = 4 (the edge) by exp(-4.5).
            var gauss = new MovingAverage(TrendType.AverageWithStdDev, WindowType.Gauss, raw, 2, 2, 0, 10).Calculate();
            Assert.Equal((6 + 8 * Math.Exp(-4.5)) / (1 + Math.Exp(-4.5)), gauss[3].value.Value, 6);

            var overlapping = new MovingAverage(TrendType.AverageWithStdDev, WindowType.BoxCar, raw, 4, 2, 0, 10).Calculate();
            Assert.Equal(4, overlapping[4].numberOfSamples);
            Assert.Equal(9, overlapping[4].value.Value, 9);

            var bins = new TrendBinSpec(0, 10, 2, 1).Measurements(raw);
            Assert.Equal(5, bins.Count);
            Assert.Equal(new EndPoints(0, 2).Min, bins.Keys.First().Min);
            Assert.Equal(3, bins.Values.First().numberOfSamples);
        }

        /// <summary>
        /// The default average's bins cover every point: here 10 bins of 9.9, the last centred on
        /// 94.05 (up to rounding). A point on min or max that the outer bins reach only up to
        /// rounding is counted: x = 8 for bins of 8/3 from 0, x = 0.3 for bins from 0.3, and the
        /// trend's x = 9.9. A trend point on an edge two bins share is counted once (x = 13 of 27
        /// points, x = 14 of 29).
        /// </summary>
        [Fact]
        public void DefaultMovingAverageBinsEveryPoint()
        {
            var raw = Enumerable.Range(0, 100).Select(i => new Vector2d(i, 2 * i)).ToArray();

            var bins = MovingAverage.FromDefault(raw).Calculate();
            Assert.Equal(10, bins.Count);
            Assert.Equal(100, bins.Values.Sum(m => m.numberOfSamples));

            var nine = raw.Take(9).ToArray();
            var fromTenths = nine.Select(p => new Vector2d(0.3 + 0.1 * p.X, p.Y)).ToArray();
            Assert.Equal(9, MovingAverage.FromDefault(nine).Calculate().Values.Sum(m => m.numberOfSamples));
            Assert.Equal(9, MovingAverage.FromDefault(fromTenths).Calculate().Values.Sum(m => m.numberOfSamples));
            var tenths = Enumerable.Range(0, 100).Select(i => new Vector2d(0.1 * i, i)).ToArray();
            Assert.Equal(100, TrendBinSpec.DefaultFromValues(tenths).Measurements(tenths).Values.Sum(m => m.numberOfSamples));
            foreach (var n in new[] { 27, 29 })
            {
                var pts = raw.Take(n).ToArray();
                Assert.Equal(n, TrendBinSpec.DefaultFromValues(pts).Measurements(pts).Values.Sum(m => m.numberOfSamples));
            }
        }

        /// <summary>
        /// Polygons: area, centroid, convexity, containment and the first edge a ray meets; areas:
        /// scaling to pixels, clipping and eroding.
        /// </summary>
        [Fact]
        public void PolygonAndAreaGeometry()
        {
            var square = new Polygon(new Vector2d(0, 0), new Vector2d(2, 0), new Vector2d(2, 2), new Vector2d(0, 2));
            var hexagon = new Polygon(Enumerable.Range(0, 6).Select(i => new Vector2d(Math.Cos(i * Math.PI / 3), Math.Sin(i * Math.PI / 3))).ToList());
            var ell = new Polygon(new Vector2d(0, 0), new Vector2d(2, 0), new Vector2d(2, 1), new Vector2d(1, 1), new Vector2d(1, 2), new Vector2d(0, 2));
            var notchedFromItsNotch = new Polygon(new Vector2d(2, 1), new Vector2d(4, 0), new Vector2d(4, 4), new Vector2d(0, 4), new Vector2d(0, 0));

            Assert.Equal(4, square.Area(), 12);
            Assert.Equal(new Vector2d(1, 1), square.Centroid());
            Assert.Equal(3, ell.Area(), 12);
            Assert.True(square.IsConvex());
            Assert.True(hexagon.IsConvex());
            Assert.False(ell.IsConvex());
            Assert.False(notchedFromItsNotch.IsConvex());
            Assert.Equal(3, ell.Tesselate().Sum(t => t.Area()), 9);
            Assert.True(ell.Contains(new Vector2d(0.5, 1.5)));
            Assert.False(ell.Contains(new Vector2d(1.5, 1.5)));
            Assert.Equal(new Vector2d(2, 0.5), square.FirstIntersection(new Ray2(new Vector2d(5, 0.5), new Vector2d(-1, 0))));

            var area = RectangularArea.FromMinMax(0.25, 0.5, 0.75, 1);
            Assert.True(area.ScaleTo(new Size(800, 600)).IsEquivalent(RectangularArea.FromMinMax(200, 300, 600, 600)));
            Assert.True(area.Clip(RectangularArea.UnitSquare()).IsEquivalent(area));
            Assert.Null(area.Clip(RectangularArea.FromMinMax(0, 0, 0.25, 0.5)));
            Assert.Null(RectangularArea.FromMinMax(0, 0, 2, 2).Erode(1));
        }
    }
}
