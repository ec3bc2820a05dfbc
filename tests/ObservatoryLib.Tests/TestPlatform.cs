using System;
using System.Threading;
using Xunit;

// The tests share one platform and one message loop, and windows must not be shown from two tests
// at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Starts the desktop platform once per test process, the way a program's main thread does:
    /// a thread of its own calls Platform.Init() and then runs the message loop, so figures shown
    /// by the tests get their windows. Platform.Run() returns whenever the last window has closed,
    /// and later tests may show more, so the thread keeps running it.
    /// </summary>
    public static class TestPlatform
    {
        private static readonly object _Baton = new object();
        private static Thread _Loop;

        /// <summary>
        /// The stand-in diagnostics server at the loopback address that the tests' ObsConfig.txt
        /// gives as DiagnosticsUrl. It starts before the platform, so it is up before any plot or
        /// window exists, whichever test comes first, and it asks each sender for its version
        /// report ("OK|6"). Tests that run in a fresh AppDomain with an ObsConfig.txt of their own
        /// have no DiagnosticsUrl and no stand-in.
        /// </summary>
        public static DiagnosticsServer Diagnostics { get; private set; }

        public static void EnsureInit()
        {
            lock (_Baton)
            {
                if (_Loop != null) return;
                var url = Config.Get().ValueOf("DiagnosticsUrl");
                if (url != null)
                    Diagnostics = new DiagnosticsServer(new Uri(url).Port, "OK|6");
                var ready = new ManualResetEventSlim();
                _Loop = new Thread(() =>
                {
                    ObservatoryLib.Platform.Init();
                    ready.Set();
                    while (true)
                    {
                        ObservatoryLib.Platform.Run();
                        Thread.Sleep(20);
                    }
                });
                _Loop.IsBackground = true;
                _Loop.Name = "Test message loop";
                _Loop.SetApartmentState(ApartmentState.STA);
                _Loop.Start();
                ready.Wait();
            }
        }
    }
}
