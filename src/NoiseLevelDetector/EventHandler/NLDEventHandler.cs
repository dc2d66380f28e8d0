/*
 * Runs a background thread that waits on a caller-supplied AutoResetEvent and invokes a callback
 * each time the event is signalled. StartEventThread stores the event and callback and starts the
 * thread, refusing while a previous thread is still alive. StopEventThread raises the stop flag,
 * signals the event to wake the waiting thread, and joins it.
 */
using System;
using System.Threading;
using MiteRia.Logger;

namespace MiteRia.NoiseLevelDetector.EventHandler
{
    public class NLDEventHandler : INLDEventHandler
    {
        private Thread m_eventWaitThread;
        /// <summary>
        /// volatile so the worker thread sees the value written by StopEventThread on another
        /// thread.
        /// </summary>
        private volatile bool m_stopThread;
        private AutoResetEvent m_event;
        private Action m_callback;

        private void WaitForEvent()
        {
            AudioServiceLogger.Instance.LogInfoMessage("NLD notification thread started.", ServiceLogComponentsMask.NLD);
            while (!m_stopThread)
            {
                m_event.WaitOne();
                // Re-checked after waking because StopEventThread signals the event itself;
                // without this check the callback would run once more during shutdown.
                if (!m_stopThread)
                {
                    m_callback?.Invoke();
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage("NLD notification thread cancelled.", ServiceLogComponentsMask.NLD);
                }
            }
            AudioServiceLogger.Instance.LogInfoMessage("NLD notification thread stopping.", ServiceLogComponentsMask.NLD);
        }

        public Boolean StartEventThread(AutoResetEvent _event, Action _callback)
        {
            // Returns false and keeps the current event and callback while the previous thread is
            // running.
            if(m_eventWaitThread != null && m_eventWaitThread.IsAlive)
            {
                return false;
            }

            m_callback = _callback;
            m_event = _event;
            m_stopThread = false;

            m_eventWaitThread = new Thread(() => WaitForEvent());

            m_eventWaitThread.Start();

            return true;
        }

        public Boolean StopEventThread()
        {
            // Set before signalling so the woken thread sees it and leaves its loop. It is set
            // even when no thread is running, and a later StartEventThread clears it again.
            m_stopThread = true;

            if(m_eventWaitThread == null || !m_eventWaitThread.IsAlive)
            {
                return false;
            }

            m_event.Set();
            // Blocks until the worker exits, including any callback already in progress.
            m_eventWaitThread.Join();

            return true;
        }
    }
}
