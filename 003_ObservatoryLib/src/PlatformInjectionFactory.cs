using Observatory.Setup;
using System;
using System.Reflection;
using System.Threading;
using ObservatoryLib.Drawing;

namespace ObservatoryLib
{
    // This class uses the Platform Injection technique  in order to allow .NET Standard code
    // to utilize OS/platform-specific behavior that must be implemented separately for
    // .NET Framework and Xamarin calls.
    public static class PlatformInjectionFactory
    {
        private static IPlatformInjectionFactory _PF;

        /// <summary>
        /// Location of Observatory binaries
        /// </summary>
        private static string _AssemblyLocation;
        /// <summary>
        /// Every accessor calls this first, so using the platform before Init fails with an
        /// explicit message rather than a null reference.
        /// </summary>
        public static void CheckInit()
        {
            if (_PF == null)
                throw new Exception("The Observatory Platform has not been initialized. Please add a line somewhere near the start of your program to initialize as follows: 'ObservatoryLib.Platform.Init();'");

        }

        //OS-specific function to initialize the platform (must be implemented by all platforms individually)
        public static void Init(IPlatformInjectionFactory pf)
        {
            _PF = pf;
            // Viz is used only to locate the assembly, so the recorded path points at this
            // library's binaries.
            _AssemblyLocation = Assembly.GetAssembly(typeof(Viz)).Location;
        }

        public static void TaskRun(Action a)
        {
            // Runs on the thread pool and returns at once, with no handle for completion or
            // failure.
            ThreadPool.QueueUserWorkItem(_ => a());
        }

        /// <summary>
        /// Number of active windows/figures
        /// </summary>
        public static int NumberOfActiveFigures { get; private set; }

        /// <summary>
        /// A handle on which a thread can wait in order to be notified 
        /// when the last figure/window is disposed.
        /// </summary>
        public static IResetWaiter AllActiveFiguresWaiter
        {
            // The waiter is created on first access, so the counters and PlatformBase share one
            // instance.
            get
            {
                if (_AllActiveFiguresWaiter == null)
                    _AllActiveFiguresWaiter = new ResetWaiter();

                return _AllActiveFiguresWaiter;
            }
        }

        private static IResetWaiter _AllActiveFiguresWaiter;

        // Add one to active figures
        private static void IncrementActiveFigures()
        {
            // The waiter is reset only on the step from 0 to 1, so a thread waiting on it blocks
            // while any figure is open.
            if (NumberOfActiveFigures == 0)
                AllActiveFiguresWaiter.Reset();
            NumberOfActiveFigures++;
        }

        // Subtract one from active figures and, if none are left,
        // set the event wait.
        private static void DecrementActiveFigures(IWindowDisplayer displayer)
        {
            // The waiter is set only on the step from 1 to 0. For example, with two windows open,
            // closing one leaves waiters blocked and closing the second releases them.
            NumberOfActiveFigures--;
            if (NumberOfActiveFigures == 0)
                AllActiveFiguresWaiter.Set();

            // Both handlers are detached so the same displayer cannot change the count again after
            // it is disposed.
            displayer.NowDisplaying -= IncrementActiveFigures;
            displayer.Disposing -= DecrementActiveFigures;
        }





        /// <summary>
        /// Create a displayer that shows figures in new OS windows
        /// </summary>
        public static IWindowDisplayer CreateWindowDisplayer()
        {
            CheckInit();
            var wd = new WindowsDisplayer(_PF.GetThreadRunner(), _PF.GetWindowMaker());
            // A displayer is counted only once it is actually showing, and uncounted when its
            // window is disposed.
            wd.NowDisplaying += IncrementActiveFigures;
            wd.Disposing += DecrementActiveFigures;
            return wd;
        }

        public static IBitmapFactory GetBitmapFactory()
        {
            CheckInit();
            return _PF.GetBitmapFactory();
        }

        public static IDiagnosticCache GetDiagnosticCache()
        {
            CheckInit();

            // One diagnostic cache is shared by the whole process and built on the first request.
            if (_Diagnostics == null)
                _Diagnostics = new WebDiagnosticCache(_PF.GetGraphicsCardInfo);

            return _Diagnostics;
        }

        private static WebDiagnosticCache _Diagnostics;

        public static IMessageBoxShower GetMessageBoxShower()
        {
            CheckInit();
            return _PF.GetMessageBoxShower();
        }

        public static IClipboard GetClipboard()
        {
            CheckInit();
            return _PF.GetClipboard();
        }
    }
}
