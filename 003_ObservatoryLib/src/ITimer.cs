/*
 * Wraps a timer that raises Elapsed at an interval given in milliseconds, with AutoReset
 * controlling whether it repeats.
 */
using System;

namespace ObservatoryLib;

public interface ITimer
{
    void SetInterval(double ms);

    bool AutoReset { get; set; }

    void Start();

    void Stop();

    event Action Elapsed;

    void Dispose();
}
