using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ObservatoryLib.Drawing;
using Observatory.Setup;
using Xunit;

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// §7: usage diagnostics reach the server named by DiagnosticsUrl. The tests' ObsConfig.txt
    /// points it at the stand-in server that TestPlatform starts on loopback before the platform.
    /// </summary>
    public class DiagnosticsTests
    {
        /// <summary>
        /// Showing a window reports the figure's syncs through the process's own cache: the count
        /// and each sync's lock name, decoded back from the msg query by the stand-in server.
        /// </summary>
        [Fact]
        public void DisplayingAFigureSendsItsComposition()
        {
            TestPlatform.EnsureInit();
            var received = new BlockingCollection<DiagnosticEvent>();
            TestPlatform.Diagnostics.Received += received.Add;
            try
            {
                DateTime before = DateTime.UtcNow;
                var w = new SplitFigure(true, new Plot2d(), new Hist()).Display(new Size(400, 300), "Diagnostics");
                Assert.True(w.WaitForDisplay.Wait(FigureTests.Timeout), "the window was not drawn");
                w.CloseWindow();

                DiagnosticEvent usage = Next(received, e => e.Type == DiagnosticType.CompositionUsage);
                Assert.NotNull(usage);
                Assert.Equal("NA", usage.InstallId);
                Assert.InRange(usage.TimestampUtc, before, DateTime.UtcNow);
                // The split's own screen layer is the third sync; its lock was given no name, so it
                // is named "Viz@" and the time it was made.
                string[] pieces = usage.Message.Split('|');
                Assert.Equal("3", pieces[0]);
                string[] names = pieces.Skip(1).OrderBy(p => p, StringComparer.Ordinal).ToArray();
                Assert.Equal(3, names.Length);
                Assert.Equal("H", names[0]);
                Assert.Equal("P2", names[1]);
                Assert.StartsWith("Viz@", names[2]);
            }
            finally
            {
                TestPlatform.Diagnostics.Received -= received.Add;
            }
        }

        /// <summary>
        /// The server's first reply "OK|6" asks for the version report, which follows the event.
        /// A cache of its own, so that its first reply is not spent by an earlier test's window.
        /// </summary>
        [Fact]
        public void AnOkReplyAskingForTheVersionBringsTheVersionReport()
        {
            TestPlatform.EnsureInit();
            var received = new BlockingCollection<DiagnosticEvent>();
            TestPlatform.Diagnostics.Received += received.Add;
            try
            {
                new WebDiagnosticCache(() => "UNKNOWN").Save(new DiagnosticEvent(DateTime.UtcNow, "NA", DiagnosticType.OtherUsage, "asks"));

                Assert.NotNull(Next(received, e => e.Type == DiagnosticType.OtherUsage && e.Message == "asks"));
                DiagnosticEvent version = Next(received, e => e.Type == DiagnosticType.VersionInfo);
                Assert.NotNull(version);
                Assert.Equal("1.0.1", version.Message);
            }
            finally
            {
                TestPlatform.Diagnostics.Received -= received.Add;
            }
        }

        /// <summary>
        /// EnableDiagnostics,false is read once per process from the working directory, so another
        /// process (Mono's C# shell) saves an event through a cache of its own, from a directory whose
        /// ObsConfig.txt points at a stand-in server of this test's. With the same script and
        /// diagnostics left on, the event arrives, so the silence is the setting's doing.
        /// </summary>
        [Fact]
        public void WithDiagnosticsDisabledNothingIsSent()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var received = new BlockingCollection<DiagnosticEvent>();
            using (var server = new DiagnosticsServer(port))
            {
                server.Received += received.Add;
                string url = "DiagnosticsUrl,http://127.0.0.1:" + port + "/DiagnosticLog.aspx";

                SaveFromAnotherProcess(url);
                Assert.True(received.TryTake(out DiagnosticEvent sent, 10000), "nothing arrived with diagnostics on");
                Assert.Equal("1|P2", sent.Message);

                SaveFromAnotherProcess(url, "EnableDiagnostics,false");
                Assert.Empty(received);
            }
        }

        /// <summary>
        /// Runs a script that saves one composition event through a WebDiagnosticCache and gives
        /// its send two seconds before the process ends.
        /// </summary>
        private static void SaveFromAnotherProcess(params string[] config)
        {
            string dir = Path.Combine(Path.GetTempPath(), "diag-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllLines(Path.Combine(dir, "ObsConfig.txt"), config);
                File.WriteAllText(Path.Combine(dir, "send.csx"),
                    "new Observatory.Setup.WebDiagnosticCache(() => \"UNKNOWN\").Save(new Observatory.Setup.DiagnosticEvent(" +
                    "System.DateTime.UtcNow, \"NA\", Observatory.Setup.DiagnosticType.CompositionUsage, \"1|P2\"));\n" +
                    "System.Threading.Thread.Sleep(2000);\n");
                var start = new ProcessStartInfo("csharp", "-r:\"" + typeof(Config).Assembly.Location + "\" send.csx")
                {
                    WorkingDirectory = dir,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                using (var p = Process.Start(start))
                {
                    string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                    Assert.True(p.WaitForExit(30000), "the script did not end");
                    Assert.True(p.ExitCode == 0 && output.Trim() == "", "the script failed: " + output);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static DiagnosticEvent Next(BlockingCollection<DiagnosticEvent> received, Func<DiagnosticEvent, bool> match)
        {
            var clock = Stopwatch.StartNew();
            while (received.TryTake(out DiagnosticEvent item, (int)Math.Max(0, 10000 - clock.ElapsedMilliseconds)))
            {
                if (match(item)) return item;
            }
            return null;
        }
    }
}
