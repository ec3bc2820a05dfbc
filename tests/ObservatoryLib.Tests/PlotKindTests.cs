using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Each kind of plot shown in a window of its own, its frame read back and
    /// checked where the data, images and text must be, found through the plot's own projection;
    /// and the input the plot kinds refuse.
    /// </summary>
    public class PlotKindTests
    {
        public PlotKindTests()
        {
            TestPlatform.EnsureInit();
        }

        [Fact]
        public void Plot2dDrawsPrimitivesAndUpdatesNamedItems()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 0.5, 1 }, new[] { 0.0, 0, 0 }, new[] { 0.0, 0.5, 1 }, new double?[] { 16, 16, 16 });
            plot.Drawing.AddPoint(0, 1, Colors.Red, 16);
            plot.Drawing.AddLine(0.2, 0.6, 0.8, 0.6, Colors.Orange, 6);
            plot.Drawing.AddLine(0.6, 0.95, 0.9, 0.95, Colors.Orange, 6);
            plot.Drawing.AddPoint(0.85, 0.85, Colors.Red, 16);
            var quad = Name.NewName();
            plot.Drawing.AddQuad(new Vector2d(0.6, 0.8), new Vector2d(0.9, 0.8), new Vector2d(0.9, 1), new Vector2d(0.6, 1), Colors.Green, quad);
            var moving = Name.NewName();
            plot.Drawing.AddPoint(0.2, 0.3, Colors.Blue, 16, moving);
            Name clicked = null;
            plot.Drawing.NamedItemClicked += e => clicked = e.Id;
            var facing = plot.Images2.AddFacingCamera(Quadrants(), new Vector2d(0.1, 0.9), new Vector2d(20, 20));
            plot.ColorRange.SetColorMinMax(0, 1);
            var w = Show(plot);
            var f = new Frame(plot);

            // Values through the colour map, literal colours as given.
            var map = plot.ColorRange.GetColorMap();
            foreach (var v in new[] { 0.0, 0.5, 1 })
                Assert.True(f.Shows(Pixel(plot, v, 0), map.GetColor(v)), $"value point {v}: {f.At(Pixel(plot, v, 0))}");
            Assert.True(f.Shows(Pixel(plot, 0, 1), Colors.Red), "point");
            Assert.True(f.Shows(Pixel(plot, 0.5, 0.6), Colors.Orange), "line");
            Assert.True(f.Shows(Pixel(plot, 0.75, 0.9), Colors.Green), "quad");
            // Within one drawing, points over lines over fills, whatever order they came in.
            Assert.True(f.Shows(Pixel(plot, 0.7, 0.95), Colors.Orange, 0) && f.Shows(Pixel(plot, 0.85, 0.85), Colors.Red, 0), "over the quad");
            Assert.True(f.Shows(Pixel(plot, 0.2, 0.3), Colors.Blue), "point");

            // A named point recoloured and moved, a named quad clicked, then the point cleared.
            plot.Drawing.UpdatePointColors(moving, Colors.Purple);
            plot.Drawing.UpdatePointPosition(moving, new V2<Real, Real>(0.4, 0.3));
            Click(w, Pixel(plot, 0.75, 0.9));
            f = new Frame(plot);
            Assert.True(f.Shows(Pixel(plot, 0.4, 0.3), Colors.Purple), "moved and recoloured");
            Assert.False(f.Shows(Pixel(plot, 0.2, 0.3), Colors.Blue, 4), "old place");
            Assert.Equal(quad, clicked);

            plot.Drawing.Clear(moving);
            f = new Frame(plot);
            Assert.False(f.Shows(Pixel(plot, 0.4, 0.3), Colors.Purple, 4), "cleared");

            // A drawing that takes the place of a removed one keeps points over fills, and
            // only it follows the window's resize, not the removed drawing or image.
            Assert.True(plot.Remove(plot.Drawing));
            Assert.True(plot.Images2.RemoveImage(facing));
            var later = new Drawing2();
            later.SetLayer(2);
            later.AddQuad(new Vector2d(0, 0), new Vector2d(1, 0), new Vector2d(1, 1), new Vector2d(0, 1), Colors.Green);
            later.AddPoint(0.5, 0.5, Colors.Red, 16);
            plot.Add(later);
            plot.Camera.SetMinMax(new Vector2d(0, 0), new Vector2d(1, 1), goNow: true);
            w.SetWindowSize(900, 700);
            f = new Frame(plot);
            Assert.True(f.Shows(Pixel(plot, 0.5, 0.5), Colors.Red, 0) && f.Shows(Pixel(plot, 0.95, 0.95), Colors.Green), "after a removal " + f.At(Pixel(plot, 0.95, 0.95)));
            w.CloseWindow();
        }

        [Fact]
        public void Plot2dShowsImagesFunctionTextLegendAndColorBar()
        {
            var plot = new Plot2d();
            var picture = Quadrants();
            plot.Images2.Add2d(picture, new Vector2d(0.05, 0.05), new Vector2d(0.35, 0.05), new Vector2d(0.35, 0.35), new Vector2d(0.05, 0.35));
            plot.Screen.AddImageFractional(picture, new Vector2d(0.25, 0.3), new Vector2d(0.1, 0.1));
            plot.Images2.AddFacingCamera(picture, new Vector2d(0.85, 0.45), new Vector2d(40, 40));
            plot.Images2.Add2d(new RealImage(new[] { 0.0, 1 }, 2, 1), new Vector2d(0.5, 0.05), new Vector2d(0.8, 0.05), new Vector2d(0.8, 0.2), new Vector2d(0.5, 0.2));
            plot.Add(new FunctionGraph<Real, Real>(x => 0.5 + 0.25 * x.Value, x => (RealColor)Colors.Purple));
            var title = plot.Screen.AddTitle("Title");
            plot.Text.AddToPlot("label", 0.6, 0.3);
            var legend = plot.AddLegend(new List<Tuple<string, IColor>> { Tuple.Create("item", (IColor)(RealColor)Colors.Orange) });
            var bar = plot.AddColorBar("v");
            var w = Show(plot, 600, 450);
            plot.Camera.SetMinMax(new Vector2d(0, 0), new Vector2d(1, 1), goNow: true);
            var f = new Frame(plot);

            // The lower left of the picture at the lower left corner of its data rectangle.
            Assert.True(f.Shows(Pixel(plot, 0.125, 0.125), Colors.Blue), "picture " + f.At(Pixel(plot, 0.125, 0.125)));
            Assert.True(f.Shows(Pixel(plot, 0.275, 0.275), Colors.Orange), "picture " + f.At(Pixel(plot, 0.275, 0.275)));
            // A value image beside the picture, its values 0 and 1 through the whole colour map.
            var map = plot.ColorRange.GetColorMap();
            Assert.True(f.Shows(Pixel(plot, 0.575, 0.125), map.GetColor(0)) && f.Shows(Pixel(plot, 0.725, 0.125), map.GetColor(1)), "values " + f.At(Pixel(plot, 0.725, 0.125)));
            // A camera-facing picture hangs from its top left corner, the right way up.
            var corner = Pixel(plot, 0.85, 0.45);
            Assert.True(f.Shows(corner + new Vector2d(10, 10), Colors.Red) && f.Shows(corner + new Vector2d(30, 30), Colors.Green), "facing " + f.At(corner + new Vector2d(10, 10)));
            // In window fractions, Y down.
            Assert.True(f.Shows(new Vector2d(0.23 * f.Width, 0.28 * f.Height), Colors.Red), "window fractions " + f.At(new Vector2d(0.23 * f.Width, 0.28 * f.Height)));
            Assert.True(f.Shows(new Vector2d(0.27 * f.Width, 0.32 * f.Height), Colors.Green), "window fractions " + f.At(new Vector2d(0.27 * f.Width, 0.32 * f.Height)));
            // The function graph, sampled across the view; title, label and legend by the ink of
            // their text.
            Assert.True(f.Shows(Pixel(plot, 0.5, 0.625), Colors.Purple), "function graph");
            Assert.True(f.Ink(title.Location, title.ContentSize()) > 20, "title");
            Assert.True(f.Ink(Pixel(plot, 0.6, 0.3), new Vector2d(40, 16)) > 20, "label");
            Assert.True(f.Any(legend.Location, legend.ContentSize(), Colors.Orange), "swatch");
            Assert.True(f.Ink(legend.Location, legend.ContentSize()) > 20, "label");
            // The legend's menu shows only on a right-click, where the click was.
            var menu = Descendants(legend).OfType<RightClickMenu>().Single();
            Assert.False(menu.IsVisible, "menu before a right-click");
            var at = legend.Location + new Vector2d(10, 10);
            foreach (var name in new[] { "MouseMove", "MouseDown", "MouseUp" })
                Raise(w, name, new MouseEventArgs(MouseButtons.Right, 1, (int)at.X, (int)at.Y, 0));
            var hide = Descendants(menu).OfType<ScreenString>().Single(s => s.Text == "Hide");
            var box = Descendants(menu).OfType<ScreenCanvas>().First();
            var near = at.ComponentWiseMax(box.Location).ComponentWiseMin(box.Location + box.ContentSize());
            Assert.True((near - at).Length < 5 && new Frame(plot).Ink(hide.Location, hide.ContentSize()) > 20, "menu at " + box.Location);
            // The settings' check box lays the legend out in a row, and Hide hides it.
            Click(w, Descendants(menu).OfType<ScreenString>().Single(s => s.Text == "Legend Settings...").Location + new Vector2d(5, 5));
            Click(w, Descendants(legend).OfType<ScreenCheckBox>().Single().Location + new Vector2d(8, 8));
            Assert.True(legend.IsHorizontal, "settings");
            at = legend.Location + new Vector2d(10, 10);
            foreach (var name in new[] { "MouseMove", "MouseDown", "MouseUp" })
                Raise(w, name, new MouseEventArgs(MouseButtons.Right, 1, (int)at.X, (int)at.Y, 0));
            Click(w, hide.Location + new Vector2d(5, 5));
            Assert.False(legend.IsVisible, "hidden");
            // Both ends of the colour map in the bar.
            Assert.True(f.Any(bar.Location, bar.ContentSize(), map.GetColor(0.02)), "low end");
            Assert.True(f.Any(bar.Location, bar.ContentSize(), map.GetColor(0.98)), "high end");

            // The function graph again, in a view far from the first.
            plot.Camera.SetMinMax(new Vector2d(4, 1.4), new Vector2d(5, 1.8), goNow: true);
            f = new Frame(plot);
            Assert.True(f.Shows(Pixel(plot, 4.5, 1.625), Colors.Purple), "resampled");
            w.CloseWindow();
        }

        [Fact]
        public void AnAxisWithItsTickLabelsAndLabelHiddenShowsNoText()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 1 }, new[] { 0.0, 1 }, Colors.Blue);
            plot.Axes.SetLabels("x", "amplitude");
            var w = Show(plot);
            plot.Camera.SetMinMax(new Vector2d(0, 0), new Vector2d(1, 1), goNow: true);
            // Left of the y axis and its tick marks.
            var at = new Vector2d(2, Pixel(plot, 0, 0.9).Y);
            var size = new Vector2d(Pixel(plot, 0, 0).X - 15, Pixel(plot, 0, 0.1).Y - at.Y);
            Assert.True(new Frame(plot).Ink(at, size) > 20, "labels before");

            plot.Axes.Y.ShowHideTickLabels = false;
            plot.Axes.Y.ShowHideAxisLabel = false;
            Assert.Equal(0, new Frame(plot).Ink(at, size));
            w.CloseWindow();
        }

        [Fact]
        public void TimePlotPutsPointsAtTheirDatesAndLabelsTheAxisWithMonths()
        {
            var plot = Plot2d.NewTimePlot();
            var days = Enumerable.Range(0, 180).Select(i => new DateTime(2024, 1, 1).AddDays(i)).ToArray();
            plot.Drawing.AddPoints(days, days.Select(d => (double)d.Month).ToArray(), Colors.Purple, days.Select(d => (double?)10).ToArray());
            var w = Show(plot);
            var f = new Frame(plot);

            Assert.True(f.Shows(Pixel(plot, new RealTime(new DateTime(2024, 3, 15)).Value, 3), Colors.Purple), "point");
            Assert.Contains(Texts(plot), t => System.Text.RegularExpressions.Regex.IsMatch(t, "Feb|Mar|Apr|May"));
            w.CloseWindow();
        }

        [Fact]
        public void Plot3dDrawsPointsAndSurfaceAndFollowsTheCamera()
        {
            var plot = new Plot3d();
            plot.Drawing.AddPoint(new Vector3d(1, 1, 1), Colors.Red, 16);
            // Vertices out of grid order, each with its x as its colour value.
            var grid = (from x in new[] { 0.0, 1, 2 } from y in new[] { 0.0, 1, 2 } select new Vector3d(x, y, 0)).Reverse().ToArray();
            var surface = Surface.FromVertices(grid, grid.Select(v => v.X).ToArray(), showVertices: false, showGrid: false, showSurface: true);
            plot.Add(surface);
            plot.ColorRange.SetColorMinMax(0, 2);
            var w = Show(plot);
            var f = new Frame(plot);
            var before = plot.Sync.View.ToPixels(new Vector3d(1, 1, 1));
            Assert.True(f.Shows(before, Colors.Red), "point " + f.At(before));
            var map = plot.ColorRange.GetColorMap();
            foreach (var x in new[] { 0.25, 1.75 })
            {
                var cell = plot.Sync.View.ToPixels(new Vector3d(x, 0.5, 0));
                Assert.True(f.Shows(cell, map.GetColor(x / 2), 2, 40), $"surface at x {x}: {f.At(cell)}");
            }

            surface.SetSurfaceColor(Colors.Green);
            plot.Camera.RotateRelative(0.5, 0.2, goNow: true);
            f = new Frame(plot);
            var after = plot.Sync.View.ToPixels(new Vector3d(1, 1, 1));
            Assert.True((after - before).Length > 20, "camera " + before + after);
            Assert.True(f.Shows(after, Colors.Red), "point after rotation");
            var green = plot.Sync.View.ToPixels(new Vector3d(1.5, 0.5, 0));
            Assert.True(f.Shows(green, Colors.Green, 2, 40), "surface colour " + f.At(green));
            w.CloseWindow();
        }

        [Fact]
        public void HistogramDrawsBarsOfItsCounts()
        {
            var hist = new Hist();
            hist.AddHistogram(Enumerable.Repeat(1.0, 30).Concat(Enumerable.Repeat(2.0, 10)).Concat(new[] { 0.0, 3.0 }).ToArray(), Colors.Blue, "a");
            var w = Show(hist);
            var f = new Frame(hist);
            // The bars' colour tints the fill below each count.
            Func<Vector2d, bool> tinted = p => f.At(p).B - f.At(p).R > 40;
            // The bin around 2 holds 10: outlined at 10, filled below, empty above.
            Assert.True(f.Shows(Pixel(hist, 2, 10), Colors.Blue), "bar top " + f.At(Pixel(hist, 2, 10)));
            Assert.True(tinted(Pixel(hist, 2, 5)) && tinted(Pixel(hist, 1, 20)), "bar fill");
            Assert.False(tinted(Pixel(hist, 2, 15)), "above the bar");
            Assert.Contains("Counts", Texts(hist));
            // Hidden, the only histogram takes its bars away; shown again, they come back.
            hist.ShowHideHistogram("a", false);
            f = new Frame(hist);
            Assert.False(tinted(Pixel(hist, 1, 20)), "hidden");
            hist.ShowHideHistogram("a", true);
            f = new Frame(hist);
            Assert.True(tinted(Pixel(hist, 1, 20)), "shown again");
            w.CloseWindow();
        }

        [Fact]
        public void DateHistogramStatsGiveSpreadsAsLengthsOfTime()
        {
            var hist = new Hist<RealTime>();
            var start = new DateTime(2024, 1, 1);
            hist.AddHistogram(new RealTime[] { start, start.AddDays(90), start.AddDays(180) }, Colors.Blue);
            hist.ExpandStatsBox(true);
            var w = Show(hist);
            // Dates 90 days apart, so a spread of 90 days and a range of 180.
            Assert.Contains("90.00:00:00", Texts(hist));
            Assert.Contains("180.00:00:00", Texts(hist));
            w.CloseWindow();
        }

        [Fact]
        public void HeatMapColoursBinsByCountAndTrendDrawsTheMeanWithTicks()
        {
            var rnd = new Random(3);
            Func<double[]> values = () => Enumerable.Range(0, 440).Select(i => (i < 400 ? 0.2 : 0.7) + 0.05 * rnd.NextDouble()).Concat(new[] { 0.0, 1 }).ToArray();
            var heat = new Plot2d();
            heat.Add(new HeatMap(values(), values()));
            var w = Show(heat);
            var f = new Frame(heat);
            // A denser bin lies further along the colour map.
            var map = heat.ColorRange.GetColorMap();
            double dense = MapFraction(map, f.At(Pixel(heat, 0.225, 0.225))), sparse = MapFraction(map, f.At(Pixel(heat, 0.725, 0.725))), empty = MapFraction(map, f.At(Pixel(heat, 0.5, 0.5)));
            Assert.True(dense > sparse && sparse > empty, $"colour fractions {dense} {sparse} {empty}");
            w.CloseWindow();

            // Two values at each x, so the mean is 1 everywhere and the spread about 1.
            var x = Enumerable.Range(0, 200).Select(i => i / 20.0).ToArray();
            var trend = new Plot2d();
            var tr = new Trend(x.Concat(x).ToArray(), x.Select(_ => 0.0).Concat(x.Select(_ => 2.0)).ToArray());
            trend.Add(tr);
            w = Show(trend);
            f = new Frame(trend);
            foreach (var at in new[] { 2.5, 5.5, 7.5 })
                Assert.True(f.Ink(Pixel(trend, at, 1) - new Vector2d(1, 2), new Vector2d(3, 5)) > 0, "mean at " + at);
            // Tick lines cross the row halfway to the caps in a few places only.
            var row = Pixel(trend, 0, 1.5);
            int ticks = f.Ink(row, new Vector2d(Pixel(trend, 10, 1.5).X - row.X, 1));
            Assert.True(ticks > 0 && ticks < 0.5 * (Pixel(trend, 10, 1.5).X - row.X), "ticks " + ticks);

            // The mean and the source points lie on layers above the band; a new colour reaches both.
            tr.SetErrorBarStyle(TrendVarianceStyle.Band);
            tr.SetVisibility(TrendVisibility.SourceAndTrend);
            tr.SetSourceAlpha(1);
            f = new Frame(trend);
            tr.SetColor(Colors.Green);
            f = new Frame(trend);
            Assert.True(f.Shows(Pixel(trend, 5.5, 1), Colors.Green), "mean over the band " + f.At(Pixel(trend, 5.5, 1)));
            Assert.True(f.Shows(Pixel(trend, 5.5, 0), Colors.Green), "source points " + f.At(Pixel(trend, 5.5, 0)));
            w.CloseWindow();
        }

        [Fact]
        public void PieShowsItsSlicesAndTakesOneAwayWhenUnchecked()
        {
            var pie = new Pie2d(new List<PieSlice> { new PieSlice("A", 30, Colors.Blue), new PieSlice("B", 50, Colors.Orange), new PieSlice("C", 20, Colors.Green) });
            var w = Show(pie);
            var f = new Frame(pie);
            var left = new Vector2d(0.6 * f.Width, f.Height);
            Assert.True(f.Any(Vector2d.Zero, left, Colors.Blue) && f.Any(Vector2d.Zero, left, Colors.Orange) && f.Any(Vector2d.Zero, left, Colors.Green), "slices");
            Assert.Contains("100 of 100", Texts(pie));

            // B's check box takes the slice away and out of the title.
            var b = Descendants(pie.Chart).OfType<ScreenCheckBox>().ElementAt(1);
            Click(w, b.Location + b.ContentSize() / 2);
            var clock = Stopwatch.StartNew();
            while (!Texts(pie).Contains("50 of 100") && clock.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            f = new Frame(pie);
            Assert.Contains("50 of 100", Texts(pie));
            Assert.False(f.Any(Vector2d.Zero, left, Colors.Orange), "slice B still shown");
            Assert.True(f.Any(Vector2d.Zero, left, Colors.Blue) && f.Any(Vector2d.Zero, left, Colors.Green), "slices A and C");
            w.CloseWindow();
        }

        [Fact]
        public void ImageViewerDrawsRowZeroAtTheTopAndReportsTheClickedValue()
        {
            var viewer = new ImageViewer(new RealImage(Enumerable.Range(0, 16).Select(i => (double)(i / 4)).ToArray(), 4, 4));
            var w = Show(viewer);
            var f = new Frame(viewer);
            var top = Pixel(viewer, 1.5, 0.5);
            var bottom = Pixel(viewer, 1.5, 3.5);
            if (top.Y > bottom.Y) { var t = top; top = bottom; bottom = t; }
            var map = viewer.ColorRange.GetColorMap();
            Assert.True(f.Shows(top, map.GetColor(0)) && f.Shows(bottom, map.GetColor(1)), $"rows {f.At(top)} {f.At(bottom)}");

            // The cell in column 2 of row 1.
            Click(w, new Vector2d(Pixel(viewer, 2.5, 0.5).X, top.Y + (bottom.Y - top.Y) / 3));
            f = new Frame(viewer);
            Assert.Matches(@"^Pixel: 2\.\d\d,1\.\d\d \| Value: 1$", viewer.CoordLabel.Text);
            Assert.True(f.Ink(viewer.CoordLabel.Location, viewer.CoordLabel.ContentSize()) > 20, "label drawn");
            w.CloseWindow();
        }

        [Fact]
        public void PieAndSurfaceRefuseDataTheyCannotDraw()
        {
            Assert.Equal("Must be at least one slice to make a pie!", Assert.ThrowsAny<Exception>(() => new Pie2d(new List<PieSlice>())).Message);
            Assert.Equal("Cannot add pie slice with value <= 0", Assert.ThrowsAny<Exception>(() => new Pie2d(new List<PieSlice> { new PieSlice("A", 1, Colors.Blue), new PieSlice("B", 0, Colors.Red) })).Message);
            var corner = new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0) };
            Assert.StartsWith("The source data does not form a complete grid", Assert.ThrowsAny<Exception>(() => Surface.FromVertices(corner)).Message);
            var twice = new[] { new Vector3d(0, 0, 0), new Vector3d(1, 0, 0), new Vector3d(0, 1, 0), new Vector3d(0, 1, 5) };
            Assert.StartsWith("Multiple points were supplied", Assert.ThrowsAny<Exception>(() => Surface.FromVertices(twice)).Message);
        }

        /// <summary>
        /// Where in the colour map a colour lies (0 to 1), or NaN when it is not a map colour.
        /// </summary>
        static double MapFraction(ColorMap map, Color c)
        {
            for (double t = 0; t <= 1; t += 0.002)
                if (Near(map.GetColor(t), c, 6)) return t;
            return double.NaN;
        }

        /// <summary>
        /// Every text below the plot's content.
        /// </summary>
        static List<string> Texts(Viz viz) =>
            viz.Sync.ContentOfType<ISyncable>().SelectMany(Descendants).OfType<ScreenString>().Select(s => s.Text).ToList();

        internal static IEnumerable<object> Descendants(object element)
        {
            for (var type = element.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField("_Children", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field == null) continue;
                foreach (var child in ((System.Collections.IEnumerable)field.GetValue(element)).Cast<object>().ToList())
                {
                    yield return child;
                    foreach (var below in Descendants(child)) yield return below;
                }
                yield break;
            }
        }

        /// <summary>
        /// An 8 x 8 picture in quadrants: red, orange above blue, green.
        /// </summary>
        static Bitmap Quadrants()
        {
            using (var bmp = new System.Drawing.Bitmap(8, 8))
            using (var stream = new System.IO.MemoryStream())
            {
                var quadrants = new[] { Colors.Red, Colors.Orange, Colors.Blue, Colors.Green };
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                        bmp.SetPixel(x, y, Sys(quadrants[x / 4 + 2 * (y / 4)]));
                bmp.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return Bitmap.FromBytes(stream.ToArray());
            }
        }

        static System.Drawing.Color Sys(Color c) => System.Drawing.Color.FromArgb(c.R, c.G, c.B);

        internal static Vector2d Pixel(Viz plot, double x, double y)
        {
            var view = (IViewer2d)plot.Sync.View;
            return view.ToPixels(view.To3d(new Vector2d(x, y)));
        }

        internal static FigureWindow Show(Viz viz, int width = 500, int height = 400)
        {
            var w = viz.Display(new Size(width, height), viz.GetType().Name);
            Assert.True(w.WaitForDisplay.Wait(20000), "no first frame");
            // The fit to the data comes from a worker after the first frames, and the camera
            // glides to it: wait until the view has rested for a while.
            var clock = Stopwatch.StartNew();
            for (int still = 0; still < 5 && clock.ElapsedMilliseconds < 10000; )
            {
                Thread.Sleep(100);
                still = viz.Sync.View.IsComplete() ? still + 1 : 0;
            }
            return w;
        }

        /// <summary>
        /// A left click at a window pixel, raised through the window's GL control on its thread.
        /// </summary>
        internal static void Click(FigureWindow w, Vector2d pixel)
        {
            foreach (var name in new[] { "MouseMove", "MouseDown", "MouseUp" })
                Raise(w, name, new MouseEventArgs(MouseButtons.Left, 1, (int)pixel.X, (int)pixel.Y, 0));
        }

        /// <summary>
        /// Raises a control event on the control's thread, then waits for two frames: the item
        /// under the pointer is found by a pick pass at the next paint and told at the sync after.
        /// </summary>
        internal static void Raise<T>(FigureWindow w, string name, T args)
        {
            var control = w.Figure.Host.Control;
            var handler = (Action<T>)control.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
            Func<int> frames = () => w.Figure.Host.Syncs.Sum(s => s.CompletedFrames);
            var start = frames();
            control.BeginInvoke(() => handler?.Invoke(args));
            var clock = Stopwatch.StartNew();
            while (frames() < start + 2 * w.Figure.Host.Syncs.Count && clock.ElapsedMilliseconds < 2000)
            {
                w.Figure.ForceRedraw();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// A frame read back from the window.
        /// </summary>
        internal class Frame
        {
            Bitmap _Bitmap;

            public Frame(Viz viz)
            {
                viz.ObtainScreenShot(b => _Bitmap = b);
                Assert.NotNull(_Bitmap);
            }

            public Color At(Vector2d p) => At((int)p.X, (int)p.Y);

            public Color At(int x, int y)
            {
                if (x < 0 || y < 0 || x >= _Bitmap.Width || y >= _Bitmap.Height) return Color.FromArgb(0, 0, 0, 0);
                return _Bitmap.GetPixel(x, y);
            }

            /// <summary>
            /// Whether a pixel near the given one has the colour (anti-aliasing and rounding
            /// allowed for).
            /// </summary>
            public bool Shows(Vector2d p, Color c, int radius = 2, int tolerance = 16)
            {
                for (int y = (int)p.Y - radius; y <= (int)p.Y + radius; y++)
                    for (int x = (int)p.X - radius; x <= (int)p.X + radius; x++)
                        if (Near(At(x, y), c, tolerance)) return true;
                return false;
            }

            public int Width => _Bitmap.Width;
            public int Height => _Bitmap.Height;

            /// <summary>
            /// Dark pixels (text) in a rectangle given by its upper left corner and size.
            /// </summary>
            public int Ink(Vector2d at, Vector2d size) => Count(at, size, c => c.R + c.G + c.B < 240);

            public bool Any(Vector2d at, Vector2d size, Color c) => Count(at, size, a => Near(a, c, 16)) > 0;

            int Count(Vector2d at, Vector2d size, Func<Color, bool> test)
            {
                int n = 0;
                for (int y = (int)at.Y; y < at.Y + size.Y; y++)
                    for (int x = (int)at.X; x < at.X + size.X; x++)
                        if (test(At(x, y))) n++;
                return n;
            }
        }

        static bool Near(Color a, Color c, int tolerance) =>
            Math.Abs(a.R - c.R) <= tolerance && Math.Abs(a.G - c.G) <= tolerance && Math.Abs(a.B - c.B) <= tolerance;
    }
}
