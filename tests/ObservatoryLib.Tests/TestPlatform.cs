namespace ObservatoryLib.Tests
{
    /// <summary>
    /// Initializes the desktop platform once per test process, for tests that build plots (a
    /// plot's buffers load the glyph atlas through the platform's bitmap factory). The first
    /// caller's thread becomes the message-loop thread; no test runs the loop.
    /// </summary>
    public static class TestPlatform
    {
        private static readonly object _Baton = new object();
        private static bool _Initialized;

        public static void EnsureInit()
        {
            lock (_Baton)
            {
                if (_Initialized) return;
                ObservatoryLib.Platform.Init();
                _Initialized = true;
            }
        }
    }
}
