/*
 * Abstracts a stopwatch that can be started, stopped, reset or restarted, reporting elapsed time
 * as whole milliseconds in a long.
 */
namespace ObservatoryLib.Diagnostics;

public interface IStopwatch
{
    void Reset();

    void Restart();

    void Start();

    void Stop();

    long ElapsedMs { get; }

    bool IsRunning { get; }
}
