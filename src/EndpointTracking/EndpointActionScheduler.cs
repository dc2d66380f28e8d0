using MiteRia.DataTypes;
using MiteRia.DataTypes.ComTypes;
using MiteRia.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace MiteRia.EndpointTracking
{
    /// <summary>
    /// Scheduller is a class which is scheduling an actions from quereue.
    /// </summary>
    public class EndpointActionScheduler : IEndpointActionScheduler, IDisposable
    {
        // Events

        public event DeviceEventHandler DefaultDeviceChanged;

        public event DeviceEventHandler DeviceAdded;

        public event DeviceEventHandler DeviceRemoved;

        public event DeviceStateChangedEventHandler DeviceStateChanged;

        public event EventHandler WorkCompleted;

        /// <summary>
        /// C'tor
        /// </summary>
        public EndpointActionScheduler()
        {
            m_actions = new ConcurrentQueue<DeviceEventEntry>();
            actionsArrived = new AutoResetEvent(false);
            stopWaitingForActions = new AutoResetEvent(false);
            suspendEvent = new ManualResetEvent(false);

            // WaitAny returns the lowest signalled index, so pending actions win over stop, and
            // stop wins over suspend.
            this.events = new EventWaitHandle[3] { this.actionsArrived, this.stopWaitingForActions, this.suspendEvent };
            
            // A single worker thread raises every event, so handlers see actions in queue order.
            this.workerThread = new Thread(DoActions) { Name = "EndpointActionScheduler-WorkerThread" };
            this.workerThread.Start();
        }

        /// <summary>
        /// Schedulle an event thag will be preformed soon.
        /// </summary>
        /// <param name="_action">Action type.</param>
        /// <param name="_parameters">Helper object with action parameters.</param>
        public void Schedule(DeviceEventType _action, DeviceEventInfo _parameters)
        {
            AudioServiceLogger.Instance.LogInfoMessage(string.Format("{0}.{1}({2}, {3})", nameof(EndpointActionScheduler), "Schedule", _action, _parameters.DeviceId), ServiceLogComponentsMask.AudioService);
            // The lock keeps an enqueue from interleaving with OptimizeQueue's drain and refill,
            // which would otherwise lose the new entry.
            lock (m_actions)
            {
                m_actions.Enqueue(new DeviceEventEntry(_action, _parameters));
                actionsArrived.Set();
            }
        }

        /// <summary>
        /// Suspends the actions preformance.
        /// </summary>
        /// <param name="_suspend">If require actionss suspentions</param>
        public void Suspend(bool _suspend)
        {
            suspended = _suspend;
            AudioServiceLogger.Instance.LogInfoMessage(string.Format("{0}.{1}({2})", nameof(EndpointActionScheduler), "Suspend", _suspend), ServiceLogComponentsMask.AudioService);

            if (_suspend)
            {
                suspendEvent.Set();
            }
            else
            {
                // Interrupt wakes the worker from its infinite sleep. It then optimizes the queue
                // because suspended is false.
                workerThread.Interrupt();
            }
        }

        private ConcurrentQueue<DeviceEventEntry> m_actions = null;
        private Thread workerThread;
        private AutoResetEvent actionsArrived;
        private AutoResetEvent stopWaitingForActions;
        private ManualResetEvent suspendEvent;
        private bool suspended;
        private EventWaitHandle[] events;
        
        /// <summary>
        /// Thread function managing device event actions in queue.
        /// </summary>
        private void DoActions()
        {
            bool first = true;
            AudioServiceLogger.Instance.LogInfoMessage("Endpoint action scheduler thread is now running.", ServiceLogComponentsMask.AudioService);
            
            while (true)
            {
                // Index 0 stands for actionsArrived. While the queue is non-empty and not suspended
                // the loop skips waiting and dequeues straight away.
                int handleIndex = 0;
                if (m_actions.Count == 0 || suspended)
                {
                    if (!first && m_actions.Count == 0)
                    {
                        // Raised each time the queue drains, but not before the first wait.
                        WorkCompleted?.Invoke(this, null);
                    }
                    try
                    {
                        // While suspended only the stop and suspend events are watched, mapped
                        // back to their indexes in events.
                        handleIndex = suspended
                            ? WaitHandle.WaitAny(new WaitHandle[] { stopWaitingForActions, suspendEvent }) + 1
                            : WaitHandle.WaitAny(events);
                    }
                    catch (ThreadInterruptedException)
                    {
                        // A wakeup that arrives before the worker parks is handled like one in
                        // the suspend sleep.
                        if (!suspended)
                        {
                            OptimizeQueue();
                            suspendEvent.Reset();
                        }
                        continue;
                    }
                    first = false;
                }

                if (events[handleIndex].Equals(stopWaitingForActions))
                {
                    break;
                }

                // While suspended the worker parks here, and only Interrupt can wake it.
                if (events[handleIndex].Equals(suspendEvent))
                {
                    try
                    {
                        Thread.Sleep(Timeout.Infinite);
                    }
                    catch (ThreadInterruptedException)
                    {
                        // A wakeup while still suspended leaves suspendEvent set. The loop then
                        // waits again and either parks or sees the stop event, which ranks ahead
                        // of it.
                        if (!suspended)
                        {
                            OptimizeQueue();
                            // suspendEvent is a manual-reset event, so it must be reset here or
                            // every later wait would fall back into suspension.
                            suspendEvent.Reset();
                        }
                        continue;
                    }
                }

                if (m_actions.TryDequeue(out DeviceEventEntry entry))
                {
                    switch (entry.EventType)
                    {
                        case DeviceEventType.DefaultDeviceChange:
                            DefaultDeviceChanged?.Invoke(this, new DeviceEventArgs(entry.Info.DeviceId));
                            break;
                        case DeviceEventType.DeviceAdded:
                            DeviceAdded?.Invoke(this, new DeviceEventArgs(entry.Info.DeviceId));
                            break;
                        case DeviceEventType.DeviceRemoved:
                            DeviceRemoved?.Invoke(this, new DeviceEventArgs(entry.Info.DeviceId));
                            break;
                        case DeviceEventType.DeviceStateChanged:
                            // DeviceStateChanged entries are expected to carry
                            // ExtendedDeviceEventInfo.
                            ExtendedDeviceEventInfo info = entry.Info as ExtendedDeviceEventInfo;
                            DeviceStateChanged?.Invoke(this, new DeviceStateChangedEventArgs(info.DeviceId, info.NewState));
                            break;
                        default:
                            break;
                    }
                }
            }
            AudioServiceLogger.Instance.LogInfoMessage("Endpoint action scheduler thread stopped.", ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Optimizes the queue by removing all redundant actions. For example if there are two device added actions 
        /// with the same device id we will remain only one, because the second one is redundant.  
        /// </summary>
        private void OptimizeQueue()
        {
            lock (m_actions)
            {
                List<DeviceEventEntry> queueCopy = m_actions.ToList();
                // Distinct keeps devices in order of first appearance, though the final order
                // comes from the sort below.
                var devices = queueCopy.Select(action => action.Info.DeviceId).Distinct();
                DeviceEventEntry lastDefault = queueCopy.LastOrDefault(action => action.EventType == DeviceEventType.DefaultDeviceChange);
                List<DeviceEventEntry> result = new List<DeviceEventEntry>();

                foreach (string device in devices)
                {
                    var actionList = queueCopy.Where(action => action.Info.DeviceId == device);
                    List<DeviceEventEntry> temp = new List<DeviceEventEntry>();

                    foreach (var action in actionList)
                    {
                        // States above Active are treated as the device going away. A later
                        // removal wipes any earlier entries for that device. For example, Added
                        // then Removed then Added for one device leaves just the final Added.
                        if (action.EventType == DeviceEventType.DeviceRemoved || 
                            (action.EventType == DeviceEventType.DeviceStateChanged && (action.Info as ExtendedDeviceEventInfo).NewState > DeviceState.Active))
                        {
                            temp.Clear();
                            temp.Add(action);
                        }

                        // An add or a return to Active likewise replaces everything earlier for
                        // that device.
                        if (action.EventType == DeviceEventType.DeviceAdded || 
                            (action.EventType == DeviceEventType.DeviceStateChanged && (action.Info as ExtendedDeviceEventInfo).NewState == DeviceState.Active))
                        {
                            temp.Clear();
                            temp.Add(action);
                        }

                        // Only one DefaultDeviceChange survives across all devices: the newest one
                        // in the queue. Entries that match none of these rules are dropped.
                        if (action.EventType == DeviceEventType.DefaultDeviceChange && ReferenceEquals(action, lastDefault))
                        {
                            result.RemoveAll(queued => queued.EventType == DeviceEventType.DefaultDeviceChange);
                            temp.Add(action);
                        }
                    }

                    result.AddRange(new List<DeviceEventEntry>(temp));
                }

                // Survivors are put back in their original queue order. IndexOf compares entries
                // by reference against the copy.
                result.Sort((c, d) => queueCopy.IndexOf(c).CompareTo(queueCopy.IndexOf(d)));
                
                DeviceEventEntry dummyAction = null;
                while (m_actions.TryDequeue(out dummyAction)) ;

                result.ForEach(action => { m_actions.Enqueue(action); });
            }
        }

        public void Dispose()
        {
            stopWaitingForActions.Set();
            // Interrupt is needed only when the worker is parked in its suspended sleep; a worker
            // waiting for actions is woken by the stop event, and an interrupt there would throw.
            if (suspended && workerThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
            {
                workerThread.Interrupt();
            }

            // The join waits only briefly, so the handles are disposed only if the worker has
            // finished.
            if (workerThread.Join(5))
            {
                events.ToList().ForEach(@event =>
                {
                    try
                    {
                        @event.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
    }
}
