namespace MiteRia.NoiseLevelDetector.EventHandler
{
    using System;
    using System.Threading;

    /// <summary>
    /// Waits on the given event on a separate thread and calls the callback each time the event is
    /// signalled. Because the event is an auto-reset event, each signal wakes the wait once.
    /// StartEventThread returns false when the thread cannot be started.
    /// </summary>
    public interface INLDEventHandler
    {
        /// <summary>
        /// Starts the event thread.
        /// </summary>
        /// <param name="_event">The event.</param>
        /// <param name="_callback">The callback.</param>
        bool StartEventThread(AutoResetEvent _event, Action _callback);

        /// <summary>
        /// Stops the event thread.
        /// </summary>
        bool StopEventThread();
    }
}
