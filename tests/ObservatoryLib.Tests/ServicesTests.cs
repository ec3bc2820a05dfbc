/*
 * Exercises platform services against real files and a real window: bitmap files, logging to
 * subscribers, the console and crash dumps, parsing of the configuration file, and which renderer
 * a plot gets. Each test works in its own temporary folder, which Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObservatoryLib;
using ObservatoryLib.Drawing;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Bitmap files, logging, the configuration file, built-in resources and the
    /// choice of renderer.
    /// </summary>
    public class ServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string _Dir = Path.Combine(Path.GetTempPath(), "ObsServices" + Guid.NewGuid().ToString("N"));

        public ServicesTests()
        {
            TestPlatform.EnsureInit();
            Directory.CreateDirectory(_Dir);
        }

        public void Dispose()
        {
            Directory.Delete(_Dir, true);
        }

        [Fact]
        public void BitmapFilesAreReadAndWrittenThroughThePlatformCodec()
        {
            var source = Path.Combine(_Dir, "in.png");
            // The input PNG is written by System.Drawing, so the library's Bitmap reads a file it
            // did not write itself.
            using (var image = new System.Drawing.Bitmap(3, 2))
            {
                image.SetPixel(0, 0, System.Drawing.Color.FromArgb(10, 20, 30));
                image.SetPixel(2, 1, System.Drawing.Color.FromArgb(200, 100, 50));
                image.Save(source, System.Drawing.Imaging.ImageFormat.Png);
            }

            var bitmap = Bitmap.FromFile(source);
            Assert.Equal(3, bitmap.Width);
            Assert.Equal(2, bitmap.Height);
            Assert.Equal(Color.FromArgb(10, 20, 30), bitmap.GetPixel(0, 0));

            var copy = Path.Combine(_Dir, "copy.png");
            bitmap.Save(copy);
            var again = Bitmap.FromBytes(File.ReadAllBytes(copy));
            Assert.Equal(Color.FromArgb(10, 20, 30), again.GetPixel(0, 0));
            Assert.Equal(Color.FromArgb(200, 100, 50), again.GetPixel(2, 1));
        }

        [Fact]
        public void LibraryMessagesReachTheConsoleHookLoggerSubscribersAndCrashDumps()
        {
            var console = new List<string>();
            // The console hook is shared by all code, so it is saved here and put back in finally.
            var hook = OConsole.ActionWriteLine;
            // The lock keeps additions to the list in order whichever thread logs.
            OConsole.ActionWriteLine = o => { lock (console) console.Add(o.ToString()); };
            try
            {
                // A plot's logger passes its messages on to the shared VizLogger.
                var tag = Guid.NewGuid().ToString();
                var heard = new List<string>();
                // The subscription keeps this tag from Warn upward, so Info is dropped. Only the
                // Error reaches the console.
                ObsLogger.VizLogger.SubscribeTag(heard.Add, tag, LogLevel.Warn);
                var plot = new Plot2d();
                plot.Logger.Info("quiet", tag);
                plot.Logger.Warn("loud", tag);
                plot.Logger.Error("bad", tag);
                Assert.Equal(new[] { "loud", "bad" }, heard);
                Assert.Contains("bad", console);
                Assert.DoesNotContain("loud", console);

                var own = new ObsLogger();
                own.SubscribeConsole();
                own.Warn("hello", "here");
                // The level is right-aligned in eight characters, then the tag and the message
                // follow, separated by bars.
                Assert.Contains("    Warn|here|hello", console);
                var errorsOnly = new ObsLogger();
                errorsOnly.SubscribeConsole(LogLevel.Error);
                errorsOnly.Info("hush", "there");
                errorsOnly.Error("bang", "there");
                Assert.DoesNotContain("    Info|there|hush", console);
                Assert.Contains("   Error|there|bang", console);

                // Taking the list of files before Fatal lets the new dump be found by difference,
                // and Single insists on exactly one.
                var dumps = Directory.GetFiles(".", "ObsExceptions*.txt");
                plot.Logger.Fatal("crashed", true);
                var dump = Directory.GetFiles(".", "ObsExceptions*.txt").Except(dumps).Single();
                Assert.Contains("crashed", File.ReadAllLines(dump));
                File.Delete(dump);
            }
            finally
            {
                OConsole.ActionWriteLine = hook;
            }
        }

        [Fact]
        public void ConfigFileIsReadAsKeyCommaValueLines()
        {
            var file = Path.Combine(_Dir, "ObsConfig.txt");
            // The asserts show a space after the comma still reads true, "maybe" reads true, a
            // third field leaves SetupDir null, and a line with no comma is accepted.
            File.WriteAllLines(file, new[] { "GLVersion,3.3", "ForceSWRender, true", "AllowTransparency,maybe", "SetupDir,a,b", "no comma" });

            var config = new Config(file);
            var compatibility = new CompatibilityConfig(file);

            Assert.Equal("3.3", config.ValueOf("GLVersion"));
            Assert.Null(config.SetupDir());
            Assert.True(compatibility.ForceSWRender());
            Assert.True(compatibility.AllowTransparency());
            // SingleContextCreation is true although the file never mentions it.
            Assert.True(compatibility.SingleContextCreation());
            Assert.False(new CompatibilityConfig(Path.Combine(_Dir, "absent.txt")).ForceSWRender());
            File.AppendAllLines(file, new[] { "GLVersion,4.1" });
            // A key given twice makes the whole file invalid.
            Assert.Throws<ArgumentException>(() => new Config(file));
        }

        [Fact]
        public void ModernGlGetsTheShaderRendererUnlessObsConfigForcesSoftware()
        {
            Assert.IsType<Renderer>(RendererThatDrawsASquare());
            // ForcedSoftware runs through InFreshDomain with its own three config lines.
            FigureTests.InFreshDomain(ForcedSoftware, "GLVersion,3.3", "ForceSWRender,true", "EnableDiagnostics,false");
        }

        static void ForcedSoftware()
        {
            // Version strings are read the same where the decimal mark is a comma.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            TestPlatform.EnsureInit();
            Assert.Equal(3, PlatformBase.OverrideMajor);
            Assert.Equal(3, PlatformBase.OverrideMinor);
            // The number at the start of the version string is read as 4.5 even under a culture
            // that writes decimals with a comma.
            Assert.Equal(4.5, IGLShaderExtensions.CheckWarnVersionsStatic(s => "4.5 (Core Profile) Mesa").GL);
            Assert.IsType<SoftwareRenderer>(RendererThatDrawsASquare());
        }

        static IRenderer RendererThatDrawsASquare()
        {
            var plot = FigureTests.Square(Colors.Blue);
            plot.Drawing.AddPoint(0.25, 0.25, Colors.Red, 16);
            IRenderer renderer = null;
            ((PlotSyncBase)plot.Sync).RendererCreated += r => renderer = r;
            // The renderer is captured through RendererCreated when the window first draws.
            var w = plot.Display(new Size(300, 200), "renderer");
            Assert.True(w.WaitForDisplay.Wait(FigureTests.Timeout));
            // The middle of the screenshot shows the square's blue.
            Assert.Equal(Colors.Blue, FigureTests.At(FigureTests.Shot(plot.ObtainScreenShot), 0.5, 0.5));
            // A drawing's point stays over its fill, whichever renderer draws them.
            Assert.True(new PlotKindTests.Frame(plot).Shows(PlotKindTests.Pixel(plot, 0.25, 0.25), Colors.Red, 0), "point over the square");
            FigureTests.Close(w);
            return renderer;
        }
    }
}
