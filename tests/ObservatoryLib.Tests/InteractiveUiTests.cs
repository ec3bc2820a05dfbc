using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using ObservatoryLib.Drawing;
using Xunit;
using WF = System.Windows.Forms;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// (c) The built-in interactive UI, driven as a user drives it: mouse and key events raised
    /// on a shown window's Windows Forms control reach the plots through WindowsGLControl,
    /// SyncableInputIdentifier, InteractionManager and the user actions.
    /// </summary>
    public class InteractiveUiTests
    {
        public InteractiveUiTests() => TestPlatform.EnsureInit();

        /// <summary>
        /// Drag pans by the distance dragged, Z+drag and the wheel zoom, the wheel and
        /// a double click over an axis act on that axis only, a double click resets the view,
        /// Alt+double-click centres it on the point, and Alt+move reads out the point.
        /// </summary>
        [Fact]
        public void MouseOnThe2dPlotPansZoomsAndResetsTheView()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 10 }, new[] { 0.0, 5 }, Colors.Blue);
            using (var user = new User(plot, new Size(800, 600), "2d mouse"))
            {
                var start = plot.Camera.VisibleArea();
                var lowerLeft = plot.Camera.GetPixel(start.Min);
                double perPixel = start.SideLengths.X / (plot.Camera.GetPixel(start.Max).X - lowerLeft.X);

                user.Drag(400, 300, 500, 300);
                var panned = plot.Camera.VisibleArea();
                Assert.Equal(start.Min.X - 100 * perPixel, panned.Min.X, 6);
                Assert.Equal(start.Min.Y, panned.Min.Y, 6);

                user.Hold(WF.Keys.Z, () => user.Drag(400, 300, 400, 200));
                Assert.True(plot.Camera.VisibleArea().SideLengths.X < panned.SideLengths.X / 2);
                Assert.Equal(panned.Center.X, plot.Camera.VisibleCenter().X, 6);

                user.DoubleClick(400, 300);
                AssertArea(start, plot.Camera.VisibleArea());

                user.Wheel(400, 300, 1);
                var wheeled = plot.Camera.VisibleArea().SideLengths;
                Assert.Equal(start.SideLengths.X / CameraState.ZoomStep, wheeled.X, 6);
                Assert.Equal(start.SideLengths.Y / CameraState.ZoomStep, wheeled.Y, 6);

                // The Y axis's strip lies just inside the left edge of the data.
                int axisX = (int)lowerLeft.X + 5;
                user.Wheel(axisX, 300, -1);
                Assert.Equal(wheeled.X, plot.Camera.VisibleArea().SideLengths.X, 6);
                Assert.Equal(start.SideLengths.Y, plot.Camera.VisibleArea().SideLengths.Y, 6);
                user.Wheel(axisX, 300, 1);
                user.DoubleClick(axisX, 300);
                Assert.Equal(wheeled.X, plot.Camera.VisibleArea().SideLengths.X, 6);
                Assert.Equal(start.SideLengths.Y, plot.Camera.VisibleArea().SideLengths.Y, 6);

                user.DoubleClick(400, 300);
                var target = plot.Camera.PixelToDataCoords(new Vector2d(200, 200));
                user.Hold(WF.Keys.Menu, () => user.DoubleClick(200, 200));
                Assert.Equal(0, (target - plot.Camera.VisibleCenter()).Length, 6);

                user.Hold(WF.Keys.Menu, () => user.Move(300, 310));
                var at = plot.Camera.PixelToDataCoords(new Vector2d(300, 310));
                Assert.Contains("(Px,Py) = (300,310);  (X,Y) = (" + AxisDemarcations.GoodString(at.X) + "," + AxisDemarcations.GoodString(at.Y) + ")", VisibleTexts(plot));
            }
        }

        /// <summary>
        /// Ctrl+F turns the view upside down (read back from frames), Ctrl+E makes the
        /// scales equal, and each key action shows its text at the lower left.
        /// </summary>
        [Fact]
        public void KeysFlipAndEqualiseThe2dViewAndSayWhatTheyDid()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoint(0, 0, Colors.Blue);
            plot.Drawing.AddQuad(new Point2(0, 3, Colors.Red), new Point2(10, 3, Colors.Red), new Point2(10, 5, Colors.Red), new Point2(0, 5, Colors.Red));
            Func<Color, bool> red = c => c.R > 150 && c.G < 80 && c.B < 80;
            using (var user = new User(plot, new Size(800, 600), "2d keys"))
            {
                Assert.True(red(user.PixelAt(400, 100)));
                Assert.False(red(user.PixelAt(400, 500)));

                user.Click(400, 400);
                user.Tap(WF.Keys.F, '\x06', WF.Keys.ControlKey);
                Assert.Contains("Ctrl+F|KeyPress|Rotate camera to flip upside down", VisibleTexts(plot));
                Assert.True(red(user.PixelAt(400, 500)));
                Assert.False(red(user.PixelAt(400, 100)));

                user.Tap(WF.Keys.E, '\x05', WF.Keys.ControlKey);
                Assert.Contains("Ctrl+E|KeyPress|Toggles Axis Scale Equality", VisibleTexts(plot));
                var area = plot.Camera.VisibleArea();
                var a = plot.Camera.GetPixel(area.Min);
                var b = plot.Camera.GetPixel(area.Max);
                Assert.Equal(area.SideLengths.X / Math.Abs(b.X - a.X), area.SideLengths.Y / Math.Abs(b.Y - a.Y), 9);
            }
        }

        /// <summary>
        /// A right click opens "Save Screenshot" at the pointer and a left click closes
        /// it; S+drag shows the blue selection, its menu offers Zoom and Cancel, and Zoom shows
        /// just the selected rectangle and ends the selection. The plot has no clear colour, as
        /// alone in its window it still takes the pointer.
        /// </summary>
        [Fact]
        public void RightClickMenuAndRectangleSelectionZoom()
        {
            var plot = new Plot2d();
            plot.SetClearColor();
            plot.Drawing.AddPoints(new[] { 0.0, 10 }, new[] { 0.0, 5 }, Colors.Blue);
            using (var user = new User(plot, new Size(800, 600), "2d menus"))
            {
                user.Click(300, 250, WF.MouseButtons.Right);
                var save = All<ScreenLabel>(plot).Single(l => l.Text == "Save Screenshot");
                Assert.True(IsShown(save));
                Assert.InRange(save.Location.X - 300, 0, 10);
                Assert.InRange(save.Location.Y - 250, 0, 10);
                user.Click(500, 400);
                Assert.False(IsShown(save));

                var from = plot.Camera.PixelToDataCoords(new Vector2d(200, 150));
                var to = plot.Camera.PixelToDataCoords(new Vector2d(400, 350));
                user.Press(WF.Keys.S);
                user.Move(200, 150);
                user.Down(200, 150);
                user.Move(400, 350, WF.MouseButtons.Left);
                var shade = user.PixelAt(300, 250);
                Assert.True(shade.B > shade.R + 30, "selection colour " + shade);
                user.Up(400, 350);
                user.Release(WF.Keys.S);
                var zoom = All<ScreenLabel>(plot).Single(l => l.Text == "Zoom");
                Assert.True(IsShown(zoom));
                Assert.True(IsShown(All<ScreenLabel>(plot).Single(l => l.Text == "Cancel")));
                user.Click((int)zoom.Location.X + 10, (int)zoom.Location.Y + 10);
                AssertArea(RectangularArea.FromMinMax(from.X, to.Y, to.X, from.Y), plot.Camera.VisibleArea());
                Assert.False(IsShown(zoom));
            }
        }

        /// <summary>
        /// Drag orbits the 3-D camera, Shift+drag pans, the wheel zooms, a double click
        /// resets, 2+D and 3+D switch the projection, X+Y looks straight at the XY plane, and
        /// Alt+move draws the pixel readout, which a click hides.
        /// </summary>
        [Fact]
        public void MouseAndKeysSteerThe3dCamera()
        {
            var plot = new Plot3d();
            plot.Drawing.AddPoints(new[] { 0.0, 1 }, new[] { 0.0, 1 }, new[] { 0.0, 1 }, Colors.Blue);
            using (var user = new User(plot, new Size(800, 600), "3d camera"))
            {
                var facing = Facing(plot);
                var subject = plot.Camera.GetSubject();
                var distance = (plot.Camera.GetPosition() - subject).Length;

                user.Drag(400, 300, 500, 300);
                Assert.True((Facing(plot) - facing).Length > 0.5);
                user.Hold(WF.Keys.ShiftKey, () => user.Drag(400, 300, 500, 300));
                Assert.True((plot.Camera.GetSubject() - subject).Length > 0.1);

                user.Wheel(400, 300, 1);
                Assert.True((plot.Camera.GetPosition() - plot.Camera.GetSubject()).Length < distance);

                user.DoubleClick(400, 300);
                Assert.Equal(0, (plot.Camera.GetSubject() - subject).Length, 3);
                Assert.Equal(distance, (plot.Camera.GetPosition() - subject).Length, 3);

                user.Tap(WF.Keys.D, '\0', WF.Keys.D2);
                Assert.False(plot.Camera.GetIsPerspective());
                user.Tap(WF.Keys.Y, '\0', WF.Keys.X);
                Assert.Equal(0, (Facing(plot) - new Vector3d(0, 0, -1)).Length, 6);
                user.Tap(WF.Keys.D, '\0', WF.Keys.D3);
                Assert.True(plot.Camera.GetIsPerspective());

                user.Hold(WF.Keys.Menu, () => user.Move(300, 310));
                var readout = All<ScreenString>(plot).Single(t => t.Text.StartsWith("(Px,Py)"));
                Assert.Equal("(Px,Py) = (300,310)", readout.Text);
                Assert.True(IsShown(readout));
                var frame = user.Frame();
                var p = readout.Location;
                var box = readout.ContentSize();
                Assert.True(Enumerable.Range((int)p.X, (int)box.X).Sum(x => Enumerable.Range((int)p.Y, (int)box.Y).Count(y => frame.GetPixel(x, y).G < 100)) > 20);
                user.Click(300, 310);
                Assert.False(IsShown(readout));
            }
        }

        static Vector3d Facing(Plot3d plot)
        {
            plot.Camera.GetOrientation(out var facing, out _, out _);
            return facing;
        }

        /// <summary>
        /// Ticks on good numbers, the axis titles set, and tick labels 2 % of the mean window
        /// size, also after a resize; the axis line is drawn at a small area away from zero.
        /// </summary>
        [Fact]
        public void AxesShowTicksTitlesAndLabelsSizedByTheWindow()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 10 }, new[] { 0.0, 5 }, Colors.Blue);
            plot.Axes.SetLabels("time", "height");
            using (var user = new User(plot, new Size(800, 600), "axes"))
            {
                var texts = VisibleTexts(plot);
                Assert.Contains("time", texts);
                Assert.Contains("height", texts);
                Assert.Subset(new HashSet<string>(texts), new HashSet<string>(Enumerable.Range(0, 11).Select(i => i.ToString())));
                Func<double> font = () => Math.Max(8, 0.01 * (user.ClientSize.Width + user.ClientSize.Height));
                Func<double> tick = () => All<ScreenString>(plot).First(t => IsShown(t) && t.Text == "7").ContentSize().Y;
                Assert.Equal(font(), tick(), 6);

                user.Window.SetWindowSize(1200, 900);
                user.Steady();
                Assert.Equal(font(), tick(), 6);

                // A small area far from zero for its width: the Y axis line runs between its
                // corners, in a column of dark pixels.
                plot.Camera.SetMinMax(new Vector2d(4.3, 1), new Vector2d(4.33, 3), true);
                var frame = user.Frame();
                var low = plot.Camera.GetPixel(plot.Camera.VisibleArea().Min);
                var high = plot.Camera.GetPixel(plot.Camera.VisibleArea().Max);
                var rows = Enumerable.Range((int)high.Y + 5, (int)(low.Y - high.Y) - 10);
                Assert.All(rows, y => Assert.Contains(Enumerable.Range((int)low.X - 2, 5), x => frame.GetPixel(x, y).G < 100));
            }
        }

        /// <summary>
        /// A click on a bar gives its bin and count, H+2 counts fractions,
        /// Shift+wheel narrows the bins by 1.1, and S+drag then Stats counts the selected range.
        /// Over a bar the wheel, Shift+wheel, drag and double-click act on the plot.
        /// </summary>
        [Fact]
        public void HistogramKeysWheelBarClickAndStatsOfASelection()
        {
            var r = new Random(1);
            var values = Enumerable.Range(0, 2000).Select(i => r.NextDouble() * 10).ToArray();
            var hist = new Hist();
            // A hidden histogram ahead of the shown one has no part in its bins' counts.
            hist.AddHistogram(values.Take(500).ToArray(), Colors.Green, "hidden");
            hist.ShowHideHistogram("hidden", false);
            hist.AddHistogram(values, Colors.Blue, "u");
            using (var user = new User(hist, new Size(800, 600), "histogram"))
            {
                var bars = hist.Sync.ContentOfType<HistogramSyncable<Real>>().Single();
                HistogramSyncable<Real>.BinInfo bin = default;
                bars.BinSelected += b => bin = b;
                // The selection comes at a later sync; under load that can be after two frames.
                void ClickBar()
                {
                    bin = default;
                    user.Click(400, 400);
                    for (var clock = Stopwatch.StartNew(); bin.CountsByHist == null && clock.ElapsedMilliseconds < 5000;)
                        Thread.Sleep(10);
                }
                ClickBar();
                double width = bin.Max.Value - bin.Min.Value;
                int count = values.Count(v => v >= bin.Min.Value && v < bin.Max.Value);
                Assert.Equal(count, bin.CountsByHist[0]);
                Assert.Contains(count.ToString(), VisibleTexts(hist));

                user.Tap(WF.Keys.D2, '2', WF.Keys.H);
                Assert.Equal(HistCountingMode.Fraction, bars.CountingMode);
                Assert.Contains("Fraction", VisibleTexts(hist));

                // Over a bar the plot's mouse actions work as over its background, and a drag
                // selects no bin.
                user.Hold(WF.Keys.ShiftKey, () => user.Wheel(400, 400, 1));
                ClickBar();
                Assert.Equal(width / 1.1, bin.Max.Value - bin.Min.Value, 6);
                var fraction = AxisDemarcations.GoodString(bin.CountsByHist[0] / 2000.0);
                Assert.True(SpinWait.SpinUntil(() => VisibleTexts(hist).Contains(fraction), 5000), "fraction " + fraction);
                var view = (IViewer2d)hist.Sync.View;
                var start = view.VisibleAreaData();
                user.Wheel(400, 400, 1);
                var zoomed = view.VisibleAreaData();
                Assert.True(zoomed.SideLengths.X < start.SideLengths.X);
                bin = default;
                user.Drag(400, 400, 500, 400);
                Assert.True(view.VisibleAreaData().Min.X < zoomed.Min.X);
                Assert.Null(bin.CountsByHist);
                user.DoubleClick(400, 400);
                Assert.Equal(start.Min.X, view.VisibleAreaData().Min.X, 6);

                double from = view.PixelToDataCoords(new Vector2d(300, 150)).X, to = view.PixelToDataCoords(new Vector2d(500, 150)).X;
                user.Hold(WF.Keys.S, () => user.Drag(300, 150, 500, 180));
                // The selection's menu item, not the stats box's header at the upper left.
                var stats = All<ScreenLabel>(hist).Where(l => l.Text == "Stats" && IsShown(l)).OrderBy(l => l.Location.X).Last();
                user.Click((int)stats.Location.X + 10, (int)stats.Location.Y + 10);
                Assert.Contains(values.Count(v => v >= from && v <= to).ToString(), VisibleTexts(hist));
                Assert.Contains(VisibleTexts(hist), t => t.StartsWith("Filter range: ["));
            }
        }

        /// <summary>
        /// H+wheel makes the heat map's bins bigger (fewer colour steps across a frame), and
        /// T+1 shows the trend's source points too; a key with no name is passed over. Once
        /// removed, the heat map leaves the plot's zoom and pan as they are without it.
        /// </summary>
        [Fact]
        public void HeatMapAndTrendHotKeys()
        {
            var r = new Random(1);
            var x = Enumerable.Range(0, 20000).Select(i => r.NextDouble() + r.NextDouble()).ToArray();
            var y = Enumerable.Range(0, 20000).Select(i => r.NextDouble() + r.NextDouble()).ToArray();
            var plot = new Plot2d();
            var heatMap = new HeatMap(x, y);
            plot.Add(heatMap);
            var trend = new Trend(x.Take(300).ToArray(), y.Take(300).ToArray());
            plot.Add(trend);
            using (var user = new User(plot, new Size(800, 600), "heat map"))
            {
                Func<int> steps = () =>
                {
                    var frame = user.Frame();
                    return Enumerable.Range(101, 600).Count(i => frame.GetPixel(i, 290) != frame.GetPixel(i - 1, 290));
                };
                int before = steps();
                // A key with no name, as some keyboards send, is passed over.
                user.Press((WF.Keys)0xF3);
                user.Release((WF.Keys)0xF3);
                user.Hold(WF.Keys.H, () => user.Wheel(400, 300, 1));
                Assert.True(steps() < before);

                Assert.Equal(TrendVisibility.TrendOnly, trend.Settings.Visibility);
                user.Tap(WF.Keys.D1, '1', WF.Keys.T);
                Assert.Equal(TrendVisibility.SourceAndTrend, trend.Settings.Visibility);
                Assert.Contains("T+1|KeyPress|Toggle trend source/trend visibility (SourceAndTrend)", VisibleTexts(plot));

                Assert.True(plot.Remove(heatMap));
                user.Wheel(400, 300, 1);
                var start = plot.Camera.VisibleArea();
                double perPixel = start.SideLengths.X / (plot.Camera.GetPixel(start.Max).X - plot.Camera.GetPixel(start.Min).X);
                user.Drag(400, 300, 500, 300);
                Assert.Equal(start.Min.X - 100 * perPixel, plot.Camera.VisibleArea().Min.X, 6);
            }
        }

        /// <summary>
        /// The main menu leads to Color Range; Max's text copied into Min gives
        /// min = max, which Update refuses; the wheel, a double click and a drag over Update leave
        /// the view as it is; bounds typed over a selection (Shift+Home, Ctrl+A),
        /// with an undo between, and committed with Enter are applied, and hold while the colour
        /// bar relabels itself for them.
        /// </summary>
        [Fact]
        public void MainMenuColourRangeTakesTypedAndPastedBounds()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 1, 2 }, new[] { 0.0, 1, 2 }, new[] { 0.0, 0.5, 1 });
            plot.AddColorBar();
            using (var user = new User(plot, new Size(800, 600), "main menu"))
            {
                user.Click(20, 20);
                Assert.Contains("Main Menu", VisibleTexts(plot));
                user.Click(20, 128);
                user.Click(20, 128);
                Assert.Contains("Main Menu > Color settings > Color Range", VisibleTexts(plot));
                var boxes = All<ScreenTextBox>(plot).Where(IsShown).OrderBy(b => b.Location.Y).ToList();
                Assert.Equal(new[] { "0", "1" }, boxes.Select(b => b.Text));

                user.SelectAll(boxes[1]);
                user.Tap(WF.Keys.C, '\x03', WF.Keys.ControlKey);
                user.Click((int)boxes[0].Location.X + 140, (int)boxes[0].Location.Y + 10);
                user.Tap(WF.Keys.Back);
                user.Tap(WF.Keys.V, '\x16', WF.Keys.ControlKey);
                Assert.Equal("1", boxes[0].Text);
                var update = All<ScreenButtonString>(plot).Single(IsShown);
                user.Click((int)update.Location.X + 10, (int)update.Location.Y + 10);
                Assert.Equal(0, plot.ColorRange.GetColorMin());
                Assert.Equal(1, plot.ColorRange.GetColorMax());

                // Over a screen widget the wheel, a double click and a drag leave the plot as it is.
                user.Wheel(400, 400, 1);
                var zoomed = plot.Camera.VisibleArea();
                int ux = (int)update.Location.X + 10, uy = (int)update.Location.Y + 10;
                user.Wheel(ux, uy, 1);
                user.DoubleClick(ux, uy);
                user.Drag(ux, uy, ux + 100, uy + 100);
                AssertArea(zoomed, plot.Camera.VisibleArea());

                // Ctrl+Z takes back the "1", with the caret inside the shorter text, and tells of it.
                var changes = new List<string>();
                boxes[0].TextChanged += changes.Add;
                user.SelectAll(boxes[0]);
                user.Type("-1");
                user.Tap(WF.Keys.Z, '\x1a', WF.Keys.ControlKey);
                user.Type("1");
                Assert.Equal(new[] { "", "-", "-1", "-", "-1" }, changes);
                user.Click((int)boxes[1].Location.X + 10, (int)boxes[1].Location.Y + 10);
                user.Tap(WF.Keys.A, '\x01', WF.Keys.ControlKey);
                user.Type("0.5");
                user.Tap(WF.Keys.Enter, '\r');
                Assert.Equal(-1, plot.ColorRange.GetColorMin());
                Assert.Equal(0.5, plot.ColorRange.GetColorMax());
            }
        }

        /// <summary>
        /// A program's key handler that throws does not stop the window: the next keys are still
        /// taken in at the next frames, not run in the window's event handler, where a throw ends
        /// Platform.Run.
        /// </summary>
        [Fact]
        public void AKeyHandlerThatThrowsLeavesTheWindowTakingKeys()
        {
            var box = new ScreenTextBox("", 16);
            var viz = new ScreenOnlyViz(box);
            box.TextChanged += t => throw new InvalidOperationException("handler of " + t);
            using (var user = new User(viz, new Size(300, 100), "throwing handler"))
            {
                user.Click(20, 10);
                user.Type("12");
                Assert.Equal("12", box.Text);
            }
        }

        /// <summary>
        /// Ctrl+S opens the save dialog offering ScreenShot.png and writes the frame where
        /// the dialog says; cancelling the dialog saves nothing and says so, and the plot has the
        /// keys again, as it has after a message box a worker asks for.
        /// </summary>
        [Fact]
        public void CtrlSSavesTheFrameWhereTheDialogSays()
        {
            var plot = new Plot2d();
            plot.Drawing.AddPoints(new[] { 0.0, 1 }, new[] { 0.0, 1 }, Colors.Blue);
            var file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "obs-ui-" + Guid.NewGuid().ToString("N") + ".png");
            var said = new List<string>();
            var console = OConsole.ActionWriteLine;
            OConsole.ActionWriteLine = o => { lock (said) said.Add("" + o); };
            try
            {
                using (var user = new User(plot, new Size(600, 400), "screenshot"))
                {
                    Func<WF.Form, string, WF.Button> button = (dialog, text) => Controls(dialog).OfType<WF.Button>().Single(b => b.Text == text);
                    user.Click(300, 200);
                    user.InDialog(dialog =>
                    {
                        Controls(dialog).OfType<WF.ComboBox>().Single(c => c.Text == "ScreenShot.png").Text = file;
                        button(dialog, "Save").PerformClick();
                    });
                    var saved = Bitmap.FromFile(file);
                    Assert.Equal(user.ClientSize.Width, saved.Width);
                    Assert.Equal(user.ClientSize.Height, saved.Height);

                    user.InDialog(dialog => button(dialog, "Cancel").PerformClick());
                    lock (said) Assert.Contains("Could not save screenshot because no filename was provided.", said);
                    Assert.True(user.HasFocus, "the plot has the keys again");

                    user.InDialog(box => button(box, "No").PerformClick(), () => Assert.False(PlatformInjectionFactory.GetMessageBoxShower().ShowMessageBoxYesNo("Keys?")));
                    Assert.True(user.HasFocus, "the plot has the keys after a message box");
                }
            }
            finally
            {
                OConsole.ActionWriteLine = console;
                System.IO.File.Delete(file);
            }
        }

        static IEnumerable<WF.Control> Controls(WF.Control c) => c.Controls.Cast<WF.Control>().SelectMany(k => new[] { k }.Concat(Controls(k)));

        /// <summary>
        /// In a figure whose right plot was replaced after it was shown, a click on the border
        /// between two plots closes a pane's menu; dragging the border
        /// moves it by the distance dragged; its hide button collapses the left plot, the unhide
        /// icon brings it back, and the swap button trades the two plots.
        /// </summary>
        [Fact]
        public void SplitBorderDragsHidesAndUnhides()
        {
            var left = new Plot2d();
            left.Drawing.AddPoint(0, 0, Colors.Red);
            var right = new Plot2d();
            right.Drawing.AddPoint(0, 0, Colors.Blue);
            var first = new Plot2d();
            var split = new SplitFigure(true, left, first);
            var overlay = FigureLayer(split);
            using (var user = new User(split, overlay, new Size(1000, 500), "split"))
            {
                // The right plot takes the place of the first one in the shown figure.
                split.Replace(first, right);
                user.Steady();
                Func<RectangularArea> leftArea = () => { Thread.Sleep(500); return split.AllVizAreas()[left]; };
                int x = (int)All<SplitFigureBorder>(overlay).Single().Location.X;
                // A left click on the border closes a pane's right-click menu.
                user.Click(200, 100, WF.MouseButtons.Right);
                user.Click(x, 100);
                Assert.DoesNotContain(All<RightClickMenu>(left).Concat(All<RightClickMenu>(right)), m => m.IsVisible && ((ISyncableChild)m).Parent is BackgroundInteractions);
                user.Drag(x, 100, x - 100, 100);
                double edge = 0.5 - 100.0 / user.ClientSize.Width;
                Assert.Equal(edge, leftArea().Max.X, 3);

                var hide = All<SplitFigureBorder>(overlay).Single().HidePrevButton;
                user.Move(x - 100, 250);
                user.Click((int)hide.Location.X + 8, (int)hide.Location.Y + 8);
                Assert.Equal(0, leftArea().SideLengths.X, 6);

                var unhide = All<UnhideButton>(overlay).Single(IsShown);
                user.Move((int)unhide.Location.X + 5, (int)unhide.Location.Y + 5);
                user.Click((int)unhide.Location.X + 5, (int)unhide.Location.Y + 5);
                Assert.Equal(edge, leftArea().Max.X, 3);

                // The swap button sits on the border, over the outlines its hover shows; the
                // click lands between its arrows.
                var swap = All<SplitFigureBorder>(overlay).Single().SwapBtn;
                user.Click((int)swap.Location.X + 10, (int)swap.Location.Y + 13);
                Assert.Equal(edge, leftArea().Min.X, 3);

                // The right plot hidden, its unhide icon stays inside the window.
                hide = All<SplitFigureBorder>(overlay).Single().HideNextButton;
                user.Move((int)hide.Location.X + 8, (int)hide.Location.Y + 8);
                user.Click((int)hide.Location.X + 8, (int)hide.Location.Y + 8);
                unhide = All<UnhideButton>(overlay).Single(IsShown);
                Assert.True(unhide.Location.X + unhide.ContentSize().X <= user.ClientSize.Width, "unhide at " + unhide.Location);
            }
        }

        /// <summary>
        /// Split vertically: the first plot is on top, its pane ends where the border is drawn
        /// as the border is dragged, a border inside the lower pane follows the pointer too, and
        /// the hide button above the border hides it.
        /// </summary>
        [Fact]
        public void AVerticalSplitsBorderLiesWhereItsPanesMeet()
        {
            var top = new Plot2d();
            var bottom = new Plot2d();
            var placeholder = new Plot2d();
            var split = new SplitFigure(false, top, placeholder);
            // A plot put in another's place before the figure is shown takes its pane.
            split.Replace(placeholder, bottom);
            split.SplitChild(false, bottom, new Plot2d());
            var overlay = FigureLayer(split);
            using (var user = new User(split, overlay, new Size(800, 600), "vertical split"))
            {
                var border = All<SplitFigureBorder>(overlay).OrderBy(b => b.Location.Y).First();
                int y = (int)border.Location.Y;
                user.Drag(150, y, 150, y - 86);
                Thread.Sleep(500);
                var camera = top.Sync.View.Camera;
                Assert.Equal(0, camera.ViewportTopFlipped);
                Assert.Equal(y - 86, camera.ViewPort.Height, 2.0);
                Assert.Equal(y - 86, border.Location.Y, 2.0);
                // The lower pane, split again, has its own border, which follows the pointer too.
                var inner = All<SplitFigureBorder>(overlay).Single(b => b != border);
                int y2 = (int)inner.Location.Y;
                user.Drag(150, y2, 150, y2 + 60);
                Thread.Sleep(500);
                Assert.Equal(y2 + 60, inner.Location.Y, 2.0);

                var hide = border.HidePrevButton;
                Assert.True(hide.Location.Y < border.Location.Y, "hide above at " + hide.Location);
                user.Move((int)hide.Location.X + 8, (int)hide.Location.Y + 8);
                user.Click((int)hide.Location.X + 8, (int)hide.Location.Y + 8);
                Thread.Sleep(500);
                Assert.Equal(0, split.AllVizAreas()[top].SideLengths.Y, 6);
            }
        }

        /// <summary>
        /// In a tile figure: each pane's legend takes its own right-click, and its menu opens
        /// at the click, whole inside the pane; so does the pane's own menu, one open at a time.
        /// </summary>
        [Fact]
        public void EachLegendOfATileFigureOpensItsOwnMenuAtTheClick()
        {
            var plots = Enumerable.Range(0, 4).Select(_ => new Plot2d()).ToList();
            var legends = plots.Select(p => p.AddLegend(new List<Tuple<string, IColor>> { Tuple.Create("item", (IColor)(RealColor)Colors.Orange) })).ToList();
            var menus = legends.Select(l => PlotKindTests.Descendants(l).OfType<RightClickMenu>().Single()).ToList();
            var tile = new TileFigure(2, 2);
            for (int i = 0; i < 4; i++)
                tile.Add(plots[i], i % 2, i / 2);
            using (var user = new User(tile, plots[0], new Size(1000, 700), "legends"))
            {
                for (int i = 0; i < 4; i++)
                {
                    var camera = plots[i].Sync.View.Camera;
                    var at = legends[i].Location + legends[i].ContentSize() * 0.5;
                    user.Click((int)at.X + camera.ViewPortLeft, (int)at.Y + camera.ViewportTopFlipped, WF.MouseButtons.Right);
                    Assert.Equal(new[] { i }, Enumerable.Range(0, 4).Where(j => menus[j].IsVisible));
                    var box = PlotKindTests.Descendants(menus[i]).OfType<ScreenCanvas>().First();
                    var near = at.ComponentWiseMax(box.Location).ComponentWiseMin(box.Location + box.ContentSize());
                    Assert.True((near - at).Length < 5 && box.Location.X + box.ContentSize().X <= camera.ViewPort.Width, $"menu {i} at {box.Location}");
                    user.Click(camera.ViewPortLeft + 100, camera.ViewportTopFlipped + 200);
                }

                // A right-click on a pane's background near its right edge opens one menu, the
                // pane's, at the click and inside the pane.
                var screen = FigureLayer(tile);
                var pane = plots[2].Sync.View.Camera;
                user.Click(pane.ViewPortLeft + 480, pane.ViewportTopFlipped + 200, WF.MouseButtons.Right);
                Func<Viz, IEnumerable<RightClickMenu>> shown = v => All<RightClickMenu>(v).Where(m => m.IsVisible && ((ISyncableChild)m).Parent is BackgroundInteractions);
                var open = plots.Concat(new Viz[] { screen }).SelectMany(shown).ToList();
                Assert.Equal(shown(plots[2]), open);
                var menu = PlotKindTests.Descendants(open.Single()).OfType<ScreenCanvas>().First();
                Assert.True(menu.Location.X <= 480 && menu.Location.X + menu.ContentSize().X <= pane.ViewPort.Width && Math.Abs(menu.Location.Y - 200) < 30, "pane menu at " + menu.Location);
                // A right-click in another pane leaves one menu open, that pane's.
                var other = plots[1].Sync.View.Camera;
                user.Click(other.ViewPortLeft + 200, other.ViewportTopFlipped + 200, WF.MouseButtons.Right);
                Assert.Equal(shown(plots[1]), plots.Concat(new Viz[] { screen }).SelectMany(shown));
                // A pane's screenshot, as its menu saves, is the window's picture.
                Assert.Equal(user.ClientSize.Width, user.Frame().Width);
            }
        }

        /// <summary>
        /// Hovering and clicking a slice raise the pie's events; the image viewer reads out
        /// the clicked pixel's value until its check box switches the interactions off.
        /// </summary>
        [Fact]
        public void PieSlicesAndImageViewerPixelReadout()
        {
            var pie = new Pie2d(new List<PieSlice> { new PieSlice("A", 30, Colors.Blue), new PieSlice("B", 50, Colors.Orange), new PieSlice("C", 20, Colors.Green) });
            using (var user = new User(pie, new Size(700, 500), "pie"))
            {
                var hovered = new List<string>();
                var clicked = new List<string>();
                pie.Pie.HoveredOnSlice += slice => hovered.Add(slice?.Label);
                pie.Pie.ClickedOnSlice += slice => clicked.Add(slice?.Label);
                // The pie fills 60 % x 80 % of the window from (3 %, 15 %); A, the first 30 %,
                // runs clockwise from twelve o'clock.
                var size = user.ClientSize;
                int ax = (int)(0.33 * size.Width + 0.2 * size.Height * Math.Sin(0.5)), ay = (int)(0.55 * size.Height - 0.2 * size.Height * Math.Cos(0.5));
                user.Move(ax, ay);
                user.Click(ax, ay);
                Assert.Contains("A", hovered);
                Assert.Equal("A", clicked.Last());
            }

            var values = Enumerable.Range(0, 64 * 64).Select(i => (double)(i % 64 + 100 * (i / 64))).ToArray();
            // The viewer is the right pane of a split figure, so a click's window pixel has to be
            // taken into the pane's own viewport.
            var viewer = new ImageViewer(new RealImage(values, 64, 64), ColorMapType.Magma);
            using (var user = new User(new SplitFigure(true, new Plot2d(), viewer), viewer, new Size(900, 600), "image viewer"))
            {
                var camera = viewer.Sync.View.Camera;
                var pixel = viewer.Camera.GetPixel(new Vector2d(10.5, 20.5)) + new Vector2d(camera.ViewPortLeft, camera.ViewportTopFlipped);
                Assert.True(camera.ViewPortLeft > 0);
                user.Click((int)pixel.X, (int)pixel.Y);
                Assert.StartsWith("Pixel: 10.", viewer.CoordLabel.Text);
                Assert.EndsWith(" | Value: 2010", viewer.CoordLabel.Text);

                user.Click((int)(viewer.EnableCheck.Location.X + camera.ViewPortLeft) + 40, (int)(viewer.EnableCheck.Location.Y + camera.ViewportTopFlipped) + 8);
                Assert.False(viewer.EnableCheck.IsChecked);
                Assert.False(viewer.EnableInteractions);
                var other = viewer.Camera.GetPixel(new Vector2d(40.5, 30.5)) + new Vector2d(camera.ViewPortLeft, camera.ViewportTopFlipped);
                user.Click((int)other.X, (int)other.Y);
                Assert.EndsWith(" | Value: 2010", viewer.CoordLabel.Text);
            }
        }

        static void AssertArea(RectangularArea expected, RectangularArea actual) =>
            Assert.True((expected.Min - actual.Min).Length < 1e-6 && (expected.Max - actual.Max).Length < 1e-6, expected + " / " + actual);

        /// <summary>
        /// True when the item and everything above it is visible.
        /// </summary>
        static bool IsShown(SyncableBase item)
        {
            for (object i = item; i != null; i = (i as ISyncableChild)?.Parent)
                if (i is SyncableBase s && !s.IsVisible) return false;
            return true;
        }

        /// <summary>
        /// A tile or split figure's full-window layer, drawn over its panes.
        /// </summary>
        static ScreenOnlyViz FigureLayer(Figure figure) =>
            (ScreenOnlyViz)figure.GetType().GetField("Screen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(figure);

        static List<string> VisibleTexts(Viz viz) => All<ScreenString>(viz).Where(IsShown).Select(t => t.Text).ToList();

        /// <summary>
        /// Every item of type T in the plot: its syncables and all below them.
        /// </summary>
        static List<T> All<T>(Viz viz) => viz.Sync.ContentOfType<object>().SelectMany(i => new[] { i }.Concat(PlotKindTests.Descendants(i))).Distinct().OfType<T>().ToList();

        /// <summary>
        /// A shown figure and the user in front of it. Each event is raised on the window's
        /// Windows Forms control, on its thread, as Windows Forms raises it for real input; the
        /// figure then gets frames to take it in, except within a click or a key tap, which come
        /// as quickly as a quick user's, and after the last event of a gesture the view is left
        /// to come to rest.
        /// </summary>
        internal sealed class User : IDisposable
        {
            readonly Viz _Viz;
            readonly WF.Control _Control;

            public User(Viz viz, Size size, string title) : this(viz, viz, size, title) { }

            /// <summary>
            /// shown is the figure in the window; viz is a plot of it whose frames are counted.
            /// </summary>
            public User(IDisplayable shown, Viz viz, Size size, string title)
            {
                TestPlatform.EnsureInit();
                _Viz = viz;
                Window = shown.Display(size, title);
                Assert.True(Window.WaitForDisplay.Wait(TimeSpan.FromSeconds(30)), "no first frame");
                _Control = ((WF.Form)Window._Window).Controls[0];
                // The first frame comes before the camera and colours have taken in the content.
                for (var clock = Stopwatch.StartNew(); _Viz.Sync.CompletedFrames < 10 && clock.ElapsedMilliseconds < 3000;)
                    Thread.Sleep(10);
                Steady();
            }

            public FigureWindow Window { get; }

            public bool HasFocus => (bool)_Control.Invoke(new Func<bool>(() => _Control.Focused));

            public System.Drawing.Size ClientSize => (System.Drawing.Size)_Control.Invoke(new Func<System.Drawing.Size>(() => _Control.ClientSize));

            public void Down(int x, int y, WF.MouseButtons b = WF.MouseButtons.Left) => Raise("OnMouseDown", new WF.MouseEventArgs(b, 1, x, y, 0));
            public void Up(int x, int y, WF.MouseButtons b = WF.MouseButtons.Left) => Raise("OnMouseUp", new WF.MouseEventArgs(b, 1, x, y, 0), true);
            public void Move(int x, int y, WF.MouseButtons b = WF.MouseButtons.None) => Raise("OnMouseMove", new WF.MouseEventArgs(b, 0, x, y, 0));
            public void Wheel(int x, int y, int notches) => Raise("OnMouseWheel", new WF.MouseEventArgs(WF.MouseButtons.None, 0, x, y, 120 * notches), true);
            public void Press(WF.Keys key) => Raise("OnKeyDown", new WF.KeyEventArgs(key));
            public void Release(WF.Keys key) => Raise("OnKeyUp", new WF.KeyEventArgs(key), true);

            public void Hold(WF.Keys key, Action whileHeld)
            {
                Press(key);
                whileHeld();
                Release(key);
            }

            /// <summary>
            /// A quick click: the press, the release and the move that Mono's Windows Forms raises
            /// after a release come with no frame between them.
            /// </summary>
            public void Click(int x, int y, WF.MouseButtons b = WF.MouseButtons.Left)
            {
                Move(x, y);
                _Control.Invoke(new Action(() =>
                {
                    Handle("OnMouseDown", new WF.MouseEventArgs(b, 1, x, y, 0));
                    Handle("OnMouseUp", new WF.MouseEventArgs(b, 1, x, y, 0));
                    Handle("OnMouseMove", new WF.MouseEventArgs(WF.MouseButtons.None, 0, x, y, 0));
                }));
                Steady();
            }

            /// <summary>
            /// As Windows Forms reports a double click: down, up, down, double click, up.
            /// </summary>
            public void DoubleClick(int x, int y)
            {
                Click(x, y);
                Down(x, y);
                Raise("OnMouseDoubleClick", new WF.MouseEventArgs(WF.MouseButtons.Left, 2, x, y, 0));
                Up(x, y);
            }

            public void Drag(int x0, int y0, int x1, int y1)
            {
                Move(x0, y0);
                Down(x0, y0);
                for (int i = 1; i <= 4; i++)
                    Move(x0 + (x1 - x0) * i / 4, y0 + (y1 - y0) * i / 4, WF.MouseButtons.Left);
                Up(x1, y1);
            }

            /// <summary>
            /// A key tapped (typing c unless it is '\0') while the held keys are down, quickly: all
            /// its events come with no frame between them.
            /// </summary>
            public void Tap(WF.Keys key, char c = '\0', params WF.Keys[] held)
            {
                _Control.Invoke(new Action(() =>
                {
                    foreach (var h in held) Handle("OnKeyDown", new WF.KeyEventArgs(h));
                    Handle("OnKeyDown", new WF.KeyEventArgs(key));
                    if (c != '\0') Handle("OnKeyPress", new WF.KeyPressEventArgs(c));
                    Handle("OnKeyUp", new WF.KeyEventArgs(key));
                    foreach (var h in Enumerable.Reverse(held)) Handle("OnKeyUp", new WF.KeyEventArgs(h));
                }));
                Steady();
            }

            public void Type(string text)
            {
                foreach (var c in text)
                    Tap(c == '.' ? WF.Keys.OemPeriod : c == '-' ? WF.Keys.OemMinus : WF.Keys.D0 + (c - '0'), c);
            }

            /// <summary>
            /// Clicks at the end of a text box and selects its text with Shift+Home, letting go of
            /// Shift first, as a quick tap often does.
            /// </summary>
            public void SelectAll(ScreenTextBox box)
            {
                Click((int)box.Location.X + 140, (int)box.Location.Y + 10);
                Press(WF.Keys.ShiftKey);
                Press(WF.Keys.Home);
                Release(WF.Keys.ShiftKey);
                Release(WF.Keys.Home);
            }

            /// <summary>
            /// Does ask on a worker (unless given, presses Ctrl+S, which shows a modal save dialog
            /// on the window's thread), and answers the modal dialog there as a user would.
            /// </summary>
            public void InDialog(Action<WF.Form> answer, Action ask = null)
            {
                var asked = System.Threading.Tasks.Task.Run(ask ?? (() => Tap(WF.Keys.S, '\x13', WF.Keys.ControlKey)));
                WF.Form dialog = null;
                var clock = Stopwatch.StartNew();
                while (dialog == null && clock.ElapsedMilliseconds < 20000)
                {
                    Thread.Sleep(50);
                    _Control.Invoke(new Action(() => dialog = WF.Application.OpenForms.Cast<WF.Form>().FirstOrDefault(f => f.Modal)));
                }
                Assert.NotNull(dialog);
                _Control.Invoke(new Action(() => answer(dialog)));
                Assert.True(asked.Wait(TimeSpan.FromSeconds(20)));
            }

            public Bitmap Frame()
            {
                Steady();
                Bitmap frame = null;
                _Viz.ObtainScreenShot(b => frame = b);
                return frame;
            }

            public Color PixelAt(int x, int y) => Frame().GetPixel(x, y);

            void Raise(string handler, EventArgs e, bool steady = false)
            {
                _Control.Invoke(new Action(() => Handle(handler, e)));
                if (steady) Steady();
                else Settle();
            }

            /// <summary>
            /// Raises the event on the control; called on the control's thread.
            /// </summary>
            void Handle(string handler, EventArgs e) =>
                typeof(WF.Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(_Control, new object[] { e });

            /// <summary>
            /// Waits for two frames (a pick pass and a drawn frame), or a little while when
            /// nothing asks for a frame.
            /// </summary>
            void Settle()
            {
                int start = _Viz.Sync.CompletedFrames;
                var clock = Stopwatch.StartNew();
                while (_Viz.Sync.CompletedFrames < start + 2 && clock.ElapsedMilliseconds < 150)
                    Thread.Sleep(5);
            }

            /// <summary>
            /// Waits until the camera has stopped moving (its tweens are done).
            /// </summary>
            public void Steady()
            {
                var clock = Stopwatch.StartNew();
                string last = null;
                for (int same = 0; same < 3 && clock.ElapsedMilliseconds < 8000;)
                {
                    Settle();
                    var c = _Viz.Sync.View.Camera;
                    var now = c.Position + " " + c.Direction + " " + c.Up + " " + c.FieldOfView + " " + c.IsOrtho + " " + _Viz.Sync.View.VisibleVolumeData();
                    same = now == last ? same + 1 : 0;
                    last = now;
                }
            }

            public void Dispose() => Window.CloseWindow();
        }
    }
}
