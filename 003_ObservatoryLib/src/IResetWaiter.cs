/*
 * A set, reset and wait signal that viewer operations accept as an optional waiter.
 */
namespace ObservatoryLib;

public interface IResetWaiter
{
    void Set();

    void Reset();

    void Wait();

    bool IsSet { get; }

    void Dispose();
}
