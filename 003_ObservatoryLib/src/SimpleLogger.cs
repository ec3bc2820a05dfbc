namespace ObservatoryLib;
using System;

/// <summary>
/// Helper class for writing a debug message to the console.  Intended to be a placeholder for a full logging interface or dispatching class.
/// </summary>
public static class OConsole
{
    /// <summary>
    /// With no sink set, writes are silently dropped.
    /// </summary>
    public static Action<object> ActionWriteLine;
    public static void WriteLine(object o)
    {
        if(ActionWriteLine != null) {ActionWriteLine(o);}
    }
}

/// <summary>
/// Ids start at 0. The lock is static, but the counter belongs to each instance.
/// </summary>
public class GlobalIncrementingId
{
    private static object _Baton = new object();

    private int _Next = -1;
    public int Next()
    {
        lock(_Baton) { ++_Next; return _Next; }
    }
}
