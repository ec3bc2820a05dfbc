using System.Threading;

namespace ObservatoryLib
{
    /// <summary>
    /// A wrapper for ManualResetEventSlim that can be consumed by .NET and Xamarin  code contexts
    /// </summary>
    public class ResetWaiter : IResetWaiter
    {
        /// <summary>
        /// The instance that does the actual work
        /// </summary>
        private ManualResetEventSlim _Waiter;

        /// <summary>
        /// Starts unset, so Wait blocks until the first Set.
        /// </summary>
        public ResetWaiter()
        {
            _Waiter = new ManualResetEventSlim();
        }

        /// <summary>
        ///  Set the event so that other threads may proceed
        /// </summary>
        public void Set() => _Waiter.Set();

        /// <summary>
        /// Reset the event
        /// </summary>
        public void Reset() => _Waiter.Reset();

        /// <summary>
        /// Wait for the event to be set
        /// </summary>
        public void Wait() => _Waiter.Wait();

        /// <summary>
        /// Whether the event has been set or not
        /// </summary>
        public bool IsSet => _Waiter.IsSet;
        /// <summary>
        /// After this, Set, Reset, Wait and IsSet must not be called.
        /// </summary>
        public void Dispose() => _Waiter.Dispose();
    }
}
