/*
 * Abstracts the UI message loop: marking its thread, posting actions to it, and running the
 * application.
 */
using System;

namespace ObservatoryLib;

public interface IThreadRunner
{
    void SetMessageLoopThread();

    void BeginInvoke(Action action);

    bool IsAppRunning();

    void ApplicationRun();
}
