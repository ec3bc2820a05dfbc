namespace ObservatoryLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

public class ObsLogger : IObsLogger
{
  public ObsLogger() {}
  public void Log(LogLevel level, string tag, string message)
  {
    // Logging with no subscribers does nothing.
    if(Notify != null) { Notify.Invoke(level, tag, message); }
  }
  public event Action<LogLevel, string, string> Notify;
  
  /// <summary>
  /// Shared per-area loggers; they stay silent until something subscribes.
  /// </summary>
  public static ObsLogger VizLogger = new ObsLogger();
  public static ObsLogger TimerLogger = new ObsLogger();
  public static ObsLogger RenderLogger = new ObsLogger();
  public static ObsLogger DiagnosticsLogger = new ObsLogger();
  public static ObsLogger SetupLogger = new ObsLogger();
}

/// <summary>
/// Utility methods for ObsLogger.
/// </summary>
public static class LoggerExtensions
{
  /// <summary>
  /// Add an existing logger as a subscriber of another existing logger: e.g.
  /// add an existing logger that prints to the console as a subscriber of a new logger.
  /// </summary>
  public static void Subscribe(this IObsLogger logger, IObsLogger other)
  {
    // Forwards every level unfiltered; there is no matching unsubscribe here.
    logger.Notify += other.Log;
  }
  
  // =v= Convenience Subscriptions =v=
  /// <summary>
  /// Convenience method for subscribing to a logger, bypassing the LogLevel argument.
  /// </summary>
  /// <param name="minLevel">Filter this subscription.</param>
  public static void Subscribe(this IObsLogger logger, Action<string, string> listener, LogLevel minLevel)
  {
    logger.Notify += (l,t,m)=>
    {
      // Relies on LogLevel ordering, with a higher value meaning more severe.
      if(l >= minLevel) { listener(t, m); }
    };
  }
  
  /// <summary>
  /// Convenience method for subscribing to a logger with a specific tag.
  /// </summary>
  public static void SubscribeTag(this IObsLogger logger, Action<string> listener, string tag, LogLevel minLevel)
  {
    logger.Notify += (l,t,m)=>
    {
      // Exact tag match, so a null tag only matches logging done without a tag.
      if(l >= minLevel && t == tag) { listener(m); }
    };
  }
  
  /// <summary>
  /// Writes messages to console with the LogLevel, the tag, and the message.
  /// </summary>
  public static void SubscribeConsole(this IObsLogger logger, LogLevel leve = LogLevel.Trace)
  {
    logger.Notify += (l, t, m)=>
    {
      // Output goes through OConsole, so it stays silent until ActionWriteLine is set. The level
      // is padded to 8 characters.
      if(l >= leve) { OConsole.WriteLine(l.ToString().PadLeft(8)+"|"+t+"|"+m); }
    };
  }
  
  // =v= Safe logging extensions =v=

  public static void Fatal(this IObsLogger logger, string message, bool dumpOnCrash, object tag = null)
  {
    // Goes to the console even when the logger is null.
    OConsole.WriteLine(message);
    if(dumpOnCrash)
    {
      // Writes a file to the working directory, and can throw on I/O errors.
      PrintLog(message);
    }
    SafeLog(logger, LogLevel.Fatal, message, tag);
  }
  
  public static void Error(this IObsLogger logger, string message, object tag = null)
  {
    OConsole.WriteLine(message);
    SafeLog(logger, LogLevel.Error, message, tag);
  }
  
  public static void Warn(this IObsLogger logger, string message, object tag = null) { SafeLog(logger, LogLevel.Warn, message, tag); }
  public static void Debug(this IObsLogger logger, string message, object tag = null) { SafeLog(logger, LogLevel.Debug, message, tag); }
  public static void Info(this IObsLogger logger, string message, object tag = null) { SafeLog(logger, LogLevel.Info, message, tag); }
  
  // Null safe wrapper for logging messages.
  public static void SafeLog(this IObsLogger logger, LogLevel level, string message, object tag = null)
  {
    if(logger == null) { return; }
    // Any object can be a tag; its ToString is used.
    string tagString = tag == null ? null : tag.ToString();
    logger.Log(level, tagString, message);
  }
  
  // =v= Exception Handling =v=

  // Dump an exception to the disk: name based on current time, contains the full exception.
  public static void DumpForCrash(Exception ex)
  {
    // A null exception still writes a dump, with an empty message.
    PrintLog(ex == null ? "" : ex.ToString());
    
  }
  
  public static void PrintLog(string message)
  {
    // Generate the filename based on current time.
    string time = DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
    // The name has one-second resolution, so two dumps in the same second overwrite each other.
    string filename = "ObsExceptions" + time + ".txt";
    
    // Format the message with the time.
    List<string> lines = new List<string>();
    lines.Add("----------------Beginning of log--------------");
    lines.Add("Current (local) time: "+DateTime.Now.ToString());
    lines.Add(message);
    lines.Add("----------------End of log--------------");
    lines.Add("Current (local) time: "+DateTime.Now.ToString());
    
    // Write messages.
    File.WriteAllLines(filename, lines.ToArray());
  }
}
