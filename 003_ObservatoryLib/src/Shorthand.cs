/*
 * Sends timer counting and timing calls to one shared TimerSet keyed by string, each doing nothing
 * while DisableTimers is set, and offers W for timestamped lines written through OConsole.
 */
namespace ObservatoryLib;
using System;
using System.Diagnostics;
using ObservatoryLib.Drawing;

// Shorthand functions for dealing with timers and logging messages.
public static class Shorthand
{
    public static TimerSet<string> Timers = new TimerSet<string>();
    public static bool DisableTimers = false;
    
    public static void Inc(string item, int count = 1)
    {
      if(!DisableTimers) { Timers.Increment(item, count); }
    }
    
    public static void Start(string item)
    {
      if(!DisableTimers) { Timers.Start(item); }
    }
    
    public static void Stop(string item)
    {
      if(!DisableTimers) { Timers.Stop(item); }
    }
    
    public static void ResetAll()
    {
      if(!DisableTimers) { Timers.ResetAll(); }
    }
    
    public static void Print(Action<string> w, string denom = "")
    {
      if(!DisableTimers) { Timers.PrintElapsedAll(denom, false, true, w); }
    }

    private static Stopwatch w = new Stopwatch();
    
    /// <summary>
    /// Prints the local time, the milliseconds since the previous W call padded to four characters,
    /// and the text; the first call shows 0, since the stopwatch only runs after its first Restart.
    /// </summary>
    public static void W(String s)
    {
      long ms = w.ElapsedMilliseconds;
      w.Restart();
      string now = DateTime.Now.ToString("HH:mm:ss.fff");
      OConsole.WriteLine(now + " | "+ms.ToString().PadLeft(4) + " | " + s);
    }
    public static void W(object o)
    {
      if(o==null) { W("NULL"); }
      else { W(o.ToString()); }
    }
}
