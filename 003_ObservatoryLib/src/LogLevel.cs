/*
 * Log severities declared from Trace = 0 to Fatal = 5, so numeric comparison follows this order.
 */
namespace ObservatoryLib;

public enum LogLevel
{
    Trace,

    Debug,

    Info,

    Warn,

    Error,

    Fatal
}
