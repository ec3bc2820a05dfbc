using System;
using System.Globalization;

namespace ObservatoryLib
{
    public static class PlatformBase
    {
        public static bool IsMac { get; private set; } = false;
        public static bool IsUnix { get; private set; } = false;
        public static int? OverrideMajor { get; private set; }
        public static int? OverrideMinor { get; private set; }


        public static void Init(IPlatformInjectionFactory factory)
        {
            // Must run first so that later calls, such as the config lookup and figure creation,
            // pass the initialization check.
            PlatformInjectionFactory.Init(factory);

            if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                IsMac = true;
            else if (Environment.OSVersion.Platform == PlatformID.Unix)
                IsUnix = true;


            // On Mac the aliased point size query is turned off and the version is forced to 4.1.
            if (IsMac)
            {
                GLLimits.QueryAliasedPointSizeRange = false;
                OverrideMajor = 4;
                OverrideMinor = 1;
            }

            // Applied after the Mac defaults, so a configured GLVersion wins. The value is parsed
            // with the invariant culture, and an unparsable value throws. For example, "3.3" gives
            // major 3 and minor 3, because 33 % 10 = 3.
            string forceGlVersion = Config.Get().ValueOf("GLVersion");
            if (forceGlVersion != null)
            {
                var d = double.Parse(forceGlVersion, CultureInfo.InvariantCulture);
                OverrideMajor = (int)d;
                OverrideMinor = (int)Math.Round(d * 10) % 10;
            }
        }

        /// <summary>
        /// A handle on which a thread can wait in order to be notified 
        /// when the last figure/window is disposed.
        /// </summary>
        public static IResetWaiter AllActiveFiguresWaiter => PlatformInjectionFactory.AllActiveFiguresWaiter;

        /// <summary>
        /// Number of windows (or more precisely, figures) still open.
        /// For platforms other than desktop (Android, iOS) this will always be
        /// 1 since only one figure can be displayed at a time
        /// </summary>
        public static int NumberOfActiveFigures => PlatformInjectionFactory.NumberOfActiveFigures;
    }
}
