/*
 * Runs actions for other threads at points in the plot's frame cycle and lets callers wait until
 * the result has been displayed. Actions queue in _ToDo and run when the plot reports its first
 * render or a completed synchronization. A caller then waits for its action to set its waiter, and
 * then for the next frame-complete event, which releases the _Finals waiters. Before the first
 * render callers do not block; their waiters instead hold back IsDisplayComplete, which the plot
 * uses to decide when it has first settled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObservatoryLib
{
    public class SyncDisplayQueue
    {
        IPlotSyncBase _Sync;
        bool _Disposed = false;
        object _Baton = new object();
        Queue<Tuple<Action<IResetWaiter>, IResetWaiter>> _ToDo = new Queue<Tuple<Action<IResetWaiter>, IResetWaiter>>();
        Queue<IResetWaiter> _Finals = new Queue<IResetWaiter>();
        Queue<IResetWaiter> _WaitWhenDisplaying = new Queue<IResetWaiter>();

        public SyncDisplayQueue(IPlotSyncBase sync)
        {
            _Sync = sync;
            _Sync.FirstRenderComplete += ExecuteQueue;
            _Sync.SynchronizationComplete += ExecuteQueue;
            _Sync.FrameComplete += Flush;
        }

        /// <summary>
        /// Releases every waiter queued for the frame that just finished; each Set happens outside
        /// the lock.
        /// </summary>
        void Flush()
        {
            while (true)
            {
                IResetWaiter c = null;
                lock (_Baton)
                {
                    if (_Finals.Count == 0)
                        break;
                    c = _Finals.Dequeue();
                }
                if (c != null)
                    c.Set();
            }
        }

        /// <summary>
        /// Actions run outside the lock, so one may queue another, which this loop then also runs;
        /// it stops only once the queue is seen empty.
        /// </summary>
        void ExecuteQueue()
        {
            if (!_Sync.RenderedOnce()) return;
            while (true)
            {
                Tuple<Action<IResetWaiter>, IResetWaiter> next = null;
                lock (_Baton)
                {
                    if (_ToDo.Count > 0)
                        next = _ToDo.Dequeue();
                }
                if (next != null)
                    next.Item1(next.Item2);
                lock (_Baton)
                {
                    if (_ToDo.Count == 0)
                        break;
                }
            }
        }

        /// <summary>
        /// Queues from a pool task so the caller never blocks; the wrapper sets the waiter after
        /// the action, letting that task's wait proceed.
        /// </summary>
        public void QueueNoWait(Action action)
        {
            Task.Run(() => {
                Action<IResetWaiter> full = (m) => {
                    action();
                    m.Set();
                };
                QueueAndWait(full);
            });
        }

        /// <summary>
        /// After disposal this returns at once without queuing. The action must set the waiter it
        /// receives, or the caller stays blocked until Dispose. The redraw is requested on another
        /// task so the queued action gets a synchronization pass to run in.
        /// </summary>
        public void QueueAndWait(Action<IResetWaiter> action)
        {
            if (_Disposed) return;
            IResetWaiter block = new ResetWaiter();
            lock (_Baton)
                _ToDo.Enqueue(new Tuple<Action<IResetWaiter>, IResetWaiter>(action, block));
            PlatformInjectionFactory.TaskRun(() => {
                _Sync.ForceRedraw();
            });
            if (_Sync.RenderedOnce())
            {
                block.Wait();
                var finalBlock = new ResetWaiter();
                lock (_Baton)
                    _Finals.Enqueue(finalBlock);
                finalBlock.Wait();
            }
            else
            {
                lock (_Baton)
                {
                    if (block == null)
                        OConsole.WriteLine("about to enqueue null!");
                    _WaitWhenDisplaying.Enqueue(block);
                }
            }
        }

        /// <summary>
        /// True for an empty queue, so with no pre-render actions only the view decides settling.
        /// </summary>
        public bool IsDisplayComplete()
        {
            lock (_Baton)
            {
                try
                {
                    return _WaitWhenDisplaying.All((i) => i.IsSet);
                } catch (Exception e)
                {
                    OConsole.WriteLine("Major error! " + e);
                    throw e;
                }
            }
        }

        /// <summary>
        /// Sets every pending waiter so blocked callers return; actions still queued are dropped
        /// without running.
        /// </summary>
        public void Dispose()
        {
            lock (_Baton)
            {
                _Disposed = true;
                foreach (var action in _ToDo)
                    action.Item2.Set();
                _ToDo.Clear();
                foreach (var final in _Finals)
                    final.Set();
                foreach (var inner in _WaitWhenDisplaying)
                    inner.Set();
            }
        }
    }
}
