/*
 * Logs by level, tag and message. Notify carries a level and two strings.
 */
using ObservatoryLib.Drawing;
using System;

namespace ObservatoryLib
{
    public interface IObsLogger
    {
        event Action<LogLevel, string, string> Notify;

        void Log(LogLevel level, string tag, string message);
    }
}
