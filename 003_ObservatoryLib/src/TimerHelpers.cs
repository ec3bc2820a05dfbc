/*
 * Exposes one shared, string-keyed TimerSet for the whole program.
 */
namespace ObservatoryLib
{
    public static class TimerHelpers
    {
        public static TimerSet<string> Timers = new TimerSet<string>();
    }
}
