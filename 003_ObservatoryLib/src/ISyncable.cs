/*
 * Interactive objects that join a plot sync group through WasAddedToSync and leave it through
 * RemoveFromSync. They flag drift through IsOutOfSync and BecameOutOfSync and run work through
 * DoWork. ISyncableChild adds a visibility flag.
 */
using System;

namespace ObservatoryLib;

public interface ISyncable : IInteractive
{
    Guid SyncableOwnerId { get; }

    void Synchronize();

    void Serialize();

    event Action BecameOutOfSync;

    bool IsOutOfSync { get; set; }

    void WasAddedToSync(IPlotSyncBase sync);

    void RemoveFromSync();

    ISyncable Parent { get; set; }

    void DoWork(Action action, SyncActionToken token = null, IResetWaiter waiter = null);
}

public interface ISyncableChild : ISyncable, IInteractive
{
    bool IsVisible { get; set; }
}
