/*
 * Extension methods that let an IThreadRunner start the application loop at most once and record a
 * single message-loop thread; both pieces of state are static, so every runner shares them.
 */
using System;

namespace ObservatoryLib
{
    public static class ExtensionsIThreadRunner
    {
        private static object _Baton = new object();

        public static bool TryApplicationRun(this IThreadRunner s)
        {
            // The check and the start share one static lock, so only one caller sees IsAppRunning
            // false and gets true back.
            lock(_Baton)
            {
                if(!s.IsAppRunning())
                {
                    s.ApplicationRun();
                    return true;
                }
                return false;
            }
        }

        private static int? _MessageLoopThread;
        public static int? MessageLoopThread => _MessageLoopThread;


        public static void TrySetMessageLoopThread(this IThreadRunner s)
        {
            int curThread = Environment.CurrentManagedThreadId;
            // A repeat call from the recorded thread returns without calling SetMessageLoopThread
            // again; any other thread throws.
            if (MessageLoopThread != null)
                if (MessageLoopThread.Value != curThread)
                    throw new Exception("Cannot initialize on current thread (" + curThread + "). Already initialized on " + MessageLoopThread.Value);
                else
                    return;

            _MessageLoopThread = Environment.CurrentManagedThreadId;
            s.SetMessageLoopThread();
        }

        public static bool IsMessageLoopThread(this IThreadRunner s)
        {
            return _MessageLoopThread != null && _MessageLoopThread.Value == Environment.CurrentManagedThreadId;
        }
    }
}
