/*
 * Runs queued actions one after another through PlatformInjectionFactory.TaskRun, but keeps only
 * the newest waiting action. The first call that finds the queue idle runs its own action and then
 * keeps draining LastAction. Calls that arrive while it is busy overwrite LastAction. For example,
 * if A is running and B then C arrive, C replaces B, so A then C run and B never does.
 */
using System;

namespace ObservatoryLib
{
    ///<summary>only keeps track of the last item queue. Good for enqueueing things that are time depended but will be immediately out of date anyways.</summary>
    public class LastItemOnlyQueue
    {
        Action LastAction;
        object _QueueBaton = new object();
        bool _Busy = false;

        public void Enqueue(Action action)
        {
            PlatformInjectionFactory.TaskRun(() =>
            {
                var busy = false;

                lock (_QueueBaton)
                {
                    if (_Busy)
                    {
                        LastAction = action;
                    }
                    else
                    {
                        // Only the call that flips _Busy becomes the runner, so at most one action
                        // runs at a time.
                        _Busy = true;
                        busy = true;
                    }
                }

                if (busy)
                {
                    action();

                    while (true)
                    {
                        Action item = null;

                        lock (_QueueBaton)
                        {
                            if (LastAction == null)
                            {
                                // _Busy is cleared under the same lock that sees LastAction empty.
                                // A later caller then either gets picked up by this loop or
                                // becomes the new runner, so no action is left waiting.
                                _Busy = false;
                                break;
                            }

                            item = LastAction;
                            LastAction = null;
                        }

                        item();
                    }
                }
            });
        }
    }
}
