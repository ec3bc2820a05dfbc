using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObservatoryLib;
using ObservatoryLib.Drawing;

namespace ObservatoryLib.Example
{
    /// <summary>
    /// A user program: starts the platform, shows the library's main kinds of figure in four
    /// windows, saves screenshots from a worker once they are drawn, and ends when the last window
    /// closes.
    /// </summary>
    public static class Program
    {
        static readonly Random _Random = new Random(1);

        public static void Main(string[] args)
        {
            Platform.Init();
            OConsole.ActionWriteLine = Console.WriteLine;

            double[] x = ObsMath.Linspace(0, 10, 400).ToArray();
            double[] y = x.Select(Math.Sin).ToArray();

            // A 2-D plot: points coloured by value, a line, a named quad, a label, legend and colour bar.
            var p = new Plot2d();
            p.Drawing.AddPoints(x, y, y);
            p.Drawing.AddLinesConnected(x, x.Select(Math.Cos).ToArray(), Colors.Red, width: 3);
            var box = Name.NewName();
            p.Drawing.AddQuad(new Vector2d(8, -1), new Vector2d(9, -1), new Vector2d(9, -0.5), new Vector2d(8, -0.5), Colors.Green, box);
            p.Drawing.NamedItemClicked += e => Console.WriteLine("box clicked");
            p.Axes.SetLabels("t [s]", "amplitude");
            p.Screen.AddTitle("Demo 2D");
            p.Text.AddToPlot("peak", Math.PI / 2, 1.0, Alignment.BottomCenter);
            p.ColorRange.SetColorMap(ColorMapType.Viridis);
            p.AddColorBar("value");
            p.AddLegend(new List<Tuple<string, IColor>> {
                Tuple.Create("sin", (IColor)new RealColor(Colors.Blue)),
                Tuple.Create("cos", (IColor)new RealColor(Colors.Red)) });
            p.Mouse.Clicked += e => Console.WriteLine(e);
            // The windows are laid out side by side on a 1920 x 1080 screen.
            var w1 = p.Display(new Rectangle(0, 0, 900, 560), "Plot2d demo");

            // Histograms, a heat map, a trend and a time plot, tiled in one window.
            var h = new Hist();
            h.AddHistogram(Normal(5000, 0, 1), Colors.Blue, "N(0,1)");
            h.AddHistogram(Normal(3000, 1.5, 0.5), Colors.Orange, "N(1.5,0.5)");
            h.AddIndicatorLine(0.0, Colors.Red, label: "zero");
            var hm = new Plot2d();
            hm.Add(new HeatMap(Normal(20000, 0, 1), Normal(20000, 0, 1)));
            hm.AddColorBar("count");
            var tr = new Plot2d();
            tr.Add(new Trend(x, x.Select(v => Math.Sin(v) + 0.3 * Normal(1, 0, 1)[0]).ToArray()));
            var tp = Plot2d.NewTimePlot();
            var days = Enumerable.Range(0, 200).Select(i => new DateTime(2024, 1, 1).AddDays(i)).ToArray();
            double walk = 0;
            tp.Drawing.AddPointsAndLines(days, days.Select(d => walk += Normal(1, 0, 1)[0]).ToArray(), Colors.Purple);
            var tile = new TileFigure(2, 2);
            tile.Add(h, 0, 1);
            tile.Add(hm, 1, 1);
            tile.Add(tr, 0, 0);
            tile.Add(tp, 1, 0);
            var w2 = tile.Display(new Rectangle(910, 0, 1000, 560), "Tiles");

            // A 3-D surface with points, a pie chart and an image, side by side.
            var p3 = Plot3d.PhysicalPlot(2);
            var grid = from a in ObsMath.Linspace(-2, 2, 21) from b in ObsMath.Linspace(-2, 2, 21)
                       select new Vector3d(a, b, Math.Sin(a) * Math.Cos(b));
            p3.Add(Surface.FromVertices(grid.ToArray(), showSurface: true));
            p3.Drawing.AddPoints(Uniform(300), Uniform(300), Uniform(300), Colors.Red);
            p3.Text.AddToPlot("origin", 0, 0, 0);
            var pie = new Pie2d(new List<PieSlice> {
                new PieSlice("A", 30, Colors.Blue), new PieSlice("B", 50, Colors.Orange), new PieSlice("C", 20, Colors.Green) });
            var gauss = from j in Enumerable.Range(0, 128) from i in Enumerable.Range(0, 128)
                        select Math.Exp(-((i - 64) * (i - 64) + (j - 64) * (j - 64)) / 800.0);
            var iv = new ImageViewer(new RealImage(gauss.ToArray(), 128, 128), ColorMapType.Magma);
            new SplitFigure(true, p3, pie, iv).Display(new Rectangle(0, 570, 1400, 500), "Split");

            // A scrolling console with the input visualiser.
            var con = new ScreenTextConsole(16, 480, 200);
            var sv = new ScreenOnlyViz(con);
            sv.AddInputVisualizer();
            sv.Display(new Rectangle(1410, 570, 500, 500), "Console");

            // Screenshots and camera calls block until a frame is drawn, so they run on a worker.
            Task.Run(async () =>
            {
                await w1.WaitForDisplay;
                await w2.WaitForDisplay;
                Directory.CreateDirectory("out");
                p.SaveScreenShot("out/plot2d.png");
                tile.SaveScreenShot("out/tiles.png");
                // Zoom scales the visible range, so 0.5 shows half of it, magnified twice.
                p.Camera.Zoom(0.5);
                p.SaveScreenShot("out/plot2d_zoom.png");
                for (int i = 0; i < 5; i++)
                    con.AddLine($"line {i}: {DateTime.Now:T}");
                w1.SetWindowTitle("Plot2d demo (done)");
            });

            Platform.Run();
            Console.WriteLine($"active figures: {PlatformBase.NumberOfActiveFigures}");
        }

        /// <summary>
        /// n samples of a normal distribution (Box-Muller).
        /// </summary>
        static double[] Normal(int n, double mean, double sigma)
        {
            return Enumerable.Range(0, n).Select(_ =>
                mean + sigma * Math.Sqrt(-2 * Math.Log(1 - _Random.NextDouble())) * Math.Cos(2 * Math.PI * _Random.NextDouble())).ToArray();
        }

        static double[] Uniform(int n)
        {
            return Enumerable.Range(0, n).Select(_ => 4 * _Random.NextDouble() - 2).ToArray();
        }
    }
}
