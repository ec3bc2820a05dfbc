/*
 * Base for items whose changes are applied on one sync thread. Other threads call DoAtSync, which
 * wraps the action to run under _Baton, queues it, marks the item out of sync and raises
 * BecameOutOfSync; Synchronize later drains the queue and runs the actions in order. While
 * Synchronize runs, DoAtSync from that same thread runs its action at once instead of queueing it.
 * WasAddedToSync binds the item to one plot sync, whose Baton then serves as _SyncLock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ObservatoryLib
{
    /// <summary>
    /// Base class for all renderable objects
    /// </summary>
    public abstract class SyncableBase : ISyncable, IInteractive
    {
        public abstract bool IsVisible { get; set; }
        public string SyncableName { get; set; }

        private readonly Guid _SyncableOwnerId = Guid.NewGuid();
        public Guid SyncableOwnerId => _SyncableOwnerId;

        public NameGenerator SerializerIds = new NameGenerator();

        protected IPlotSyncBase _Sync;

        /// <summary>
        /// Once the item is attached, _SyncLock is the plot's Baton; before that, or after removal,
        /// it is a private object.
        /// </summary>
        protected object _SyncLock { get { if (_Sync == null) { return _SyncLockBackup; } else { return _Sync.Baton; } } }
        protected object _SyncLockBackup = new object();
        protected object _Baton = new object();

        protected object _QueueBaton = new object();
        private TokenQueue _SyncTokens = new TokenQueue();
        protected IObsLogger _Logger = new ObsLogger();

        public InteractionManager Actions { get; protected set; }

        public ISyncable Parent { get; set; }

        protected bool _SyncedWithoutSerialization = true;

        // true if the item has changes that are not yet synchronized
        public virtual bool IsOutOfSync { get; set; }

        public SyncableBase(string name = null)
        {
            if (name == null) name = ".";
            SyncableName = name;
            IsOutOfSync = true;
            _Logger.Subscribe(ObsLogger.VizLogger);
            Actions = new InteractionManager(this);
        }

        //
        // summary:
        //		called on the sync thread; the actions queued
        //	by DoAtSync are carried out here.
        public virtual void Synchronize()
        {
            lock (_Baton)
            {
                List<Action> actions;
                // Lock order is _Baton, then _QueueBaton. DoAtSync takes only _QueueBaton to make
                // its decision, and queued actions take _Baton again, which this thread already
                // holds.
                lock (_QueueBaton)
                {
                    // The flags are set before the actions are taken out, so any DoAtSync these
                    // actions make on this thread runs inline. Because IsOutOfSync is cleared
                    // here, work that other threads queue while the actions run marks the item out
                    // of sync again.
                    _SynchronizingSelf = true;
                    _SyncedWithoutSerialization = true;
                    SyncThreadId = Thread.CurrentThread.ManagedThreadId;
                    IsOutOfSync = false;

                    // Actions are removed under the queue lock but run after it is released, so
                    // other threads can keep queueing; anything they add now waits for the next
                    // Synchronize.
                    actions = _SyncTokens.GetActionsAndClear();
                }

                try
                {
                    // VisibilityChanged fires on the first Synchronize, and after that only when
                    // IsVisible differs from the value seen last time, before any queued action
                    // runs.
                    if (_LastVisibility == null || _LastVisibility.Value != this.IsVisible)
                    {
                        VisibilityChanged?.Invoke();
                    }
                    _LastVisibility = this.IsVisible;

                    foreach (var i in actions)
                    {
                        i();
                    }
                }
                finally
                {
                    // Cleared under the queue lock so other threads stop seeing this thread as the
                    // one that runs actions inline; cleared also when an action throws, or later
                    // DoAtSync calls from this thread (the window's input events) would run at
                    // once, outside the paint's catch.
                    lock (_QueueBaton)
                    {
                        SyncThreadId = -1;
                        _SynchronizingSelf = false;
                    }
                }
            }
        }

        private bool? _LastVisibility = null;
        protected bool _SynchronizingSelf;

        protected event Action VisibilityChanged;

        /// <summary>
        /// A notice raised by this item itself is ignored; the reaction to any other sender is
        /// queued.
        /// </summary>
        protected void RespondWith(Action action, object sender)
        {
            if (sender == this)
                return;
            DoAtSync(action);
        }

        public event Action BecameOutOfSync;

        public void DoWork(Action action, SyncActionToken token = null, IResetWaiter waiter = null)
        {

            DoAtSync(action, token, waiter: waiter);
        }

        // if this function is called on the sync thread, then the action
        // will be carried out immediately, otherwise the action will be queued
        protected internal void DoAtSync(Action action, SyncActionToken token = null, bool captureStackTrace = false, IResetWaiter waiter = null)
        {
            if (action == null) throw new Exception("Cannot enqueue a null action in " + this.GetType()?.ToString());


            // The waiter is set only after the action returns, so a step that threw never sets it.
            Action<IResetWaiter> a = (_) =>
            {
                action();
                if (waiter != null) waiter.Set();
            };

            DoAtSync(a, waiter, token, captureStackTrace);
        }

        public bool CaptureSyncStacks
        {
            get
            {
                // Read once from ObsConfig.txt with a default of false, then cached in a static
                // field shared by every instance.
                if (_CaptureSyncStacks == null)
                {
                    _CaptureSyncStacks = new Config("ObsConfig.txt").BoolValueOf("CaptureSyncStacks", false);
                }
                return _CaptureSyncStacks.Value;
            }
        }
        private static bool? _CaptureSyncStacks = null;

        protected void DoAtSync(Action<IResetWaiter> action, IResetWaiter waiter, SyncActionToken token = null, bool captureStackTrace = false)
        {
            captureStackTrace = captureStackTrace || CaptureSyncStacks;
            if (action == null) throw new Exception("Cannot enqueue a null action in " + this.GetType()?.ToString());

            // The trace is saved before queueing, so it shows the caller rather than the sync
            // thread.
            Guid? stackTraceGuid = SaveStackTrace(captureStackTrace);

            Action a = () =>
            {
                lock (_Baton)
                {
                    try
                    {
                        action(waiter);
                    }
                    catch (Exception ex)
                    {
                        // On failure, the saved trace, if any, goes into a SyncableException that
                        // is written to the console, logged as fatal and thrown in place of the
                        // original error.
                        string stackTrace = null;

                        lock (_StackTraces)
                        {
                            if (stackTraceGuid != null)
                            {
                                if (_StackTraces.ContainsKey(stackTraceGuid.Value))
                                    stackTrace = _StackTraces[stackTraceGuid.Value];
                            }
                        }

                        var exception = new SyncableException(this, ex, stackTrace);
                        OConsole.WriteLine(exception);
                        _Logger.Fatal(exception.ToString(), Config.Get().DumpOnCrash());
                        throw exception;
                    }
                    finally
                    {
                        // The trace is dropped whether or not the action failed, so _StackTraces
                        // only holds entries for actions that have not yet run.
                        ForgetStackTrace(stackTraceGuid);
                    }
                }
            };

            bool one;
            lock (_QueueBaton)
            {
                // The action runs inline only when this thread is the one inside Synchronize; both
                // conditions are read under the queue lock that Synchronize uses to set and clear
                // them.
                one = _SynchronizingSelf && SyncThreadId == Thread.CurrentThread.ManagedThreadId;
                if (!one)
                {
                    _SyncTokens.Enqueue(a, token);
                    IsOutOfSync = true;
                    if (BecameOutOfSync != null) BecameOutOfSync();
                }
            }

            if (one)
            {
                // Runs outside the queue lock, so other threads can still queue while it executes.
                a();
            }

            // Returns at once while a Synchronize is under way, which covers every inline call;
            // otherwise it marks the item out of sync and raises BecameOutOfSync, a second time
            // for a queued call.
            OnSourceUpdatedInternally();

        }

        protected void OnSourceUpdatedInternally()
        {
            lock (_QueueBaton)
            {
                // Changes made during the item's own Synchronize do not mark it out of sync, since
                // that pass is already applying them.
                if (_SynchronizingSelf)
                    return;
                else
                    IsOutOfSync = true;
            }
            if (BecameOutOfSync != null) BecameOutOfSync();
        }


        public int SyncThreadId = -1;
        private Dictionary<Guid, string> _StackTraces = new Dictionary<Guid, string>();

        protected Guid? SaveStackTrace(bool captureStack)
        {
            if (!captureStack) return null;
            var guid = Guid.NewGuid();
            lock (_StackTraces)
            {
                _StackTraces.Add(guid, GetStackTrace(4));
            }
            return guid;
        }
        private static string GetStackTrace(int skipFrames)
        {
            return new StackTrace(skipFrames).ToString();
        }
        protected void ForgetStackTrace(Guid? g)
        {
            if (g == null) return;
            lock (_StackTraces)
            {
                _StackTraces.Remove(g.Value);
            }
        }

        //
        // summary:
        //    called when the renderer is added to a plot
        public virtual void WasAddedToSync(IPlotSyncBase sync)
        {
            // Adding the item to the same sync twice subscribes the logger again and then returns
            // without registering again; a different sync throws.
            lock (_Baton)
            {
                if (sync == null) throw new Exception("PlotSync cannot be null");
                if (_Sync != null && _Sync != sync) throw new Exception("Cannot add item to a new PlotSync. Already added to another PlotSync.");                
                _Logger.Subscribe(sync.Logger);
                if (_Sync != null)
                {
                    return;
                }
                _Sync = sync;
                _Sync.RegisterSyncable(this);
            }
        }

        //
        // summary:
        //    called when the item is removed from a plot
        public virtual void RemoveFromSync()
        {
            lock (_Baton)
            {
                // Clearing _Sync lets the item be added to another sync later and switches
                // _SyncLock back to the private backup.
                if (_Sync != null) _Sync.UnregisterSyncable(this);
                _Sync = null;
            }
        }

        public virtual void Serialize()
        {
        }
    }
}
