/*
 * Connects the Windows platform services to the shared platform base, then starts the message loop
 * through the shared runner.
 */
using ObservatoryLib.Extensions;

namespace ObservatoryLib
{
    public static class Platform
    {
        public static void Init()
        {
            PlatformBase.Init(new NetPlatformInjections());
        }

        public static void Run()
        {
            NetFormsThreadRunner.Only.TryApplicationRun();
        }
    }
}
