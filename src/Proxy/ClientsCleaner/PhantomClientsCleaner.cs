/*
 * Removes registrations whose client processes have ended. It gets the registered process ids from
 * one delegate, checks each id through IProcessWrapper and passes the dead ones to a second
 * delegate. The timer only starts after a call to TriggerCleaning. After each pass it is rearmed
 * to repeat every m_clearPeriod milliseconds while any listed process is still alive, and it is
 * stopped once all of them are gone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MiteRia.Logger;

namespace MiteRia.Proxy.ClientsCleaner
{
    public class PhantomClientsCleaner : IPhantomClientsCleaner
    {
        /// <summary>
        /// Serializes cleaning passes, so a timer callback and a direct TriggerCleaning call never
        /// run at the same time.
        /// </summary>
        private object m_lock;
        private GetRegisteredEventsProcessListDelegate m_getRegisteredEventsProcessListCall;
        private ClearPhantomClientsDelegate m_clearDelegate;
        private int m_clearPeriod;
        private Timer m_phantomClientsCleanerThread;
        private IProcessWrapper m_processWrapper;

        public PhantomClientsCleaner(IProcessWrapper _processWrapper, int _clearPeriod)
        {
            m_processWrapper = _processWrapper;
            m_lock = new object();
            m_clearPeriod = _clearPeriod;
            // A timer built with only a callback does not fire until Change is called, which
            // happens first inside TriggerCleaning.
            m_phantomClientsCleanerThread = new Timer(TriggerCleanCallback);
        }

        public void RegisterGetRegisteredEventsProcessListDelegate(
            GetRegisteredEventsProcessListDelegate _getRegisteredEventsProcessListDelegate)
        {
            m_getRegisteredEventsProcessListCall = _getRegisteredEventsProcessListDelegate;
        }

        public void RegisterClearPhantomClientsDelegate(
            ClearPhantomClientsDelegate _clearPhantomClientsDelegate)
        {
            m_clearDelegate = _clearPhantomClientsDelegate;
        }

        /// <summary>
        /// If either delegate has not been registered yet, the call does nothing and the timer is
        /// left as it was.
        /// </summary>
        public void TriggerCleaning()
        {
            if (m_getRegisteredEventsProcessListCall != null && m_clearDelegate != null)
            {
                lock (m_lock)
                {
                    List<uint> eventProcessList = m_getRegisteredEventsProcessListCall();
                    // An empty list skips the clear delegate and leaves the timer's schedule
                    // unchanged.
                    if (eventProcessList.Any())
                    {
                        // The clear delegate is called even when no process is dead, with an empty
                        // list.
                        List<uint> deadPids = GetDeadPids(eventProcessList);

                        m_clearDelegate(deadPids);

                        // Example: registered pids {10, 20, 30} with 20 dead gives 3 ≠ 1, so the
                        // timer is rearmed. If all three are dead, the counts match and the timer
                        // stops.
                        if (eventProcessList.Count == deadPids.Count)
                        {
                            // No need for new periodic check iterations
                            m_phantomClientsCleanerThread.Change(Timeout.Infinite, 0);
                        }
                        else
                        {
                            // The timer restarts with m_clearPeriod both as the delay before the
                            // next pass and as the repeat interval.
                            m_phantomClientsCleanerThread.Change(m_clearPeriod, m_clearPeriod);
                        }
                    }
                }
            }
        }

        private void TriggerCleanCallback(object _state)
        {
            TriggerCleaning();
        }

        /// <summary>
        /// Keeps the order of the input and any duplicate ids. A process counts as dead whenever
        /// IsProcessRunning returns false.
        /// </summary>
        private List<uint> GetDeadPids(List<uint> _pidsToSelect)
        {
            return _pidsToSelect
                .Where(pid =>
                {
                    return !m_processWrapper.IsProcessRunning(pid);
                })
                .ToList();
        }
    }
}
