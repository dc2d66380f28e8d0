/*
 * Runs two background threads that move notifications from a queue handler to subscribers. One
 * thread waits on an auto-reset event exposed by GetSstNotificationEventHandle and calls
 * HandleEvent each time that event is signalled. The other waits on the handler's
 * notification-ready event, drains the queue, and raises OnAcaEventNotificationReceived for each
 * AcaNotification. Initialize must run before the event handle exists, and Uninitialize stops both
 * threads through a shared flag and by signalling both events.
 */
using System;
using System.Threading;
using MiteRia.Controllers.StreamAndNotifications;
using MiteRia.Logger;
using MiteRia.OedNotifications;

namespace MiteRia.Aca.Notification
{
	public class AcaNotificationsManager : IAcaNotificationsManager, IDisposable
	{
		public event EventHandler<AcaNotification>  OnAcaEventNotificationReceived;
		public event EventHandler                   OnDefaultEndpointChanged;
		
		private INotificationHandler m_queueNotificationHandler;
		private Thread m_notificationQueueThread;
		private Thread m_notificationsManagerThread;
		private EventWaitHandle m_sstEvent;
		private EventWaitHandle m_endpointEvent;
		private EventWaitHandle m_notificationEvent;
        private bool m_isInitialized;
		/// <summary>
		/// Loop condition shared by both threads. It is checked again after each wait, so a wake-up
		/// caused by StopThreads ends the loop without doing any work.
		/// </summary>
		private bool m_readNotifications = true;
	    private bool m_isDiposed;

	    public AcaNotificationsManager(INotificationHandler _queueNotificationHandler)
		{
			m_queueNotificationHandler = _queueNotificationHandler;
		}

		/// <summary>
		/// Does nothing while already initialized. The queue is reset and its ready event fetched
		/// before either thread starts, and m_isInitialized is set only after both threads have
		/// started. Any exception is logged, and false is returned.
		/// </summary>
		public bool Initialize()
		{
			if (!m_isInitialized)
			{
				AudioServiceLogger.Instance.LogInfoMessage("Initializing ACA notification manager.",ServiceLogComponentsMask.AcaNotification);
			    try
			    {
			        // Auto-reset, so each Set releases a single wait and leads to one HandleEvent
			        // call.
			        m_sstEvent = new AutoResetEvent(false);
			        m_notificationQueueThread = new Thread(ReadSstNotifications){Name = "AcaNotificationQueueThread" };
			        m_notificationsManagerThread = new Thread(ManageNotifications) {Name = "AcaNotificationsManagerThread"};
			        m_queueNotificationHandler.ResetNotifications();
			        m_notificationEvent = m_queueNotificationHandler.GetNotificationReadyEvent();
			        m_notificationQueueThread.Start();
			        m_notificationsManagerThread.Start();
			        AudioServiceLogger.Instance.LogInfoMessage("ACA notification manager successfully initialized.", ServiceLogComponentsMask.AcaNotification);
			        m_isInitialized = true;
			    }
			    catch (Exception ex)
			    {
			        AudioServiceLogger.Instance.LogErrorMessage(
			            "ACA notification manager not started due to:\n" + ex.Message,
			            ServiceLogComponentsMask.AcaNotification);
			    }
			}
		    return m_isInitialized;
		}

	    public bool Uninitialize()
		{
            // Returns true whenever the manager ends up uninitialized, including when it was never
            // initialized.
            if (m_isInitialized)
			{
			    AudioServiceLogger.Instance.LogInfoMessage("Uninitializing ACA notification manager.", ServiceLogComponentsMask.AcaNotification);
				StopThreads();
                m_notificationEvent = null;
                m_sstEvent = null;
				m_endpointEvent = null;
				m_isInitialized = false;
			}
            return !m_isInitialized;
        }

	    public EventWaitHandle GetSstNotificationEventHandle()
	    {
	        // Null before Initialize and after Uninitialize.
	        return m_sstEvent;
	    }

	    public void ResetSstNotifications()
	    {
            AudioServiceLogger.Instance.LogVerboseMessage("Resetting notifications.", ServiceLogComponentsMask.AcaNotification);
	        m_queueNotificationHandler.ResetNotifications();
	    }

	    public void Dispose()
	    {
	        Dispose(true);
	    }

	    /// <summary>
	    /// Only the first call has any effect: it uninitializes, stopping the threads if they are
	    /// running. The _disposing argument is not consulted.
	    /// </summary>
	    protected virtual void Dispose(bool _disposing)
	    {
	        if (m_isDiposed)
	        {
	            return;
	        }

	        Uninitialize();

	        m_isDiposed = true;
	    }

		private void ReadSstNotifications()
		{
			while (m_readNotifications)
			{
				// Blocks until signalled. The flag is checked again because StopThreads also
				// signals this event to wake the thread so it can exit.
				m_sstEvent.WaitOne();
			    if (m_readNotifications)
			    {
			        m_queueNotificationHandler.HandleEvent();   
			    }
			}

            AudioServiceLogger.Instance.LogInfoMessage(m_notificationQueueThread.Name + " stopped.", ServiceLogComponentsMask.AcaNotification);

        }

        private void ManageNotifications()
		{
            while (m_readNotifications)
            {
	            m_notificationEvent.WaitOne();
	            if (m_readNotifications)
	            {
		            ReadQueueNotification();
	            }
            }
            AudioServiceLogger.Instance.LogInfoMessage(m_notificationsManagerThread.Name + " stopped.", ServiceLogComponentsMask.AcaNotification);

        }

        /// <summary>
        /// Drains the queue until GetNotification reports nothing left, so a single signal of the
        /// ready event can deliver many notifications. Notifications of other types are only
        /// logged.
        /// </summary>
        private void ReadQueueNotification()
        {
            while (true)
            {
                if (!m_queueNotificationHandler.GetNotification(out OedNotification notification))
                {
                    break;
                }

                AudioServiceLogger.Instance.LogInfoMessage("Event type: " + notification.GetType().Name + ".", ServiceLogComponentsMask.AcaNotification);

                if (notification is AcaNotification)
                {
                    // Subscribers run synchronously on the manager thread, so a slow handler
                    // delays the rest of the queue.
                    OnAcaEventNotificationReceived?.Invoke(this, notification as AcaNotification);
                }
            }
            AudioServiceLogger.Instance.LogVerboseMessage("No more notifications.", ServiceLogComponentsMask.AcaNotification);
        }

	    /// <summary>
	    /// The flag is cleared first so that woken threads exit, then the queue thread's event is
	    /// set, and the handler is stopped before its ready event is set. Each join waits up to
	    /// 1000 ms; a thread that misses this is logged and no longer waited on.
	    /// </summary>
	    private void StopThreads()
		{
			m_readNotifications = false;
			m_sstEvent.Set();
			m_queueNotificationHandler.Stop();
			m_notificationEvent.Set();
			if (!m_notificationsManagerThread.Join(1000))
			{
				AudioServiceLogger.Instance.LogErrorMessage($"{m_notificationsManagerThread.Name} not stopped in specified time: {1000} ms.", ServiceLogComponentsMask.AcaNotification);
			}

			if (!m_notificationQueueThread.Join(1000))
			{
				AudioServiceLogger.Instance.LogErrorMessage($"{m_notificationQueueThread.Name} not stopped in specified time: {1000} ms.", ServiceLogComponentsMask.AcaNotification);
			}
		}

		private void SignalDefaultEndpointChanged()
		{
			// OnDefaultEndpointChanged is raised only while m_endpointEvent is non-null;
			// Uninitialize clears it.
			if (m_endpointEvent != null)
			{
				OnDefaultEndpointChanged?.Invoke(this, EventArgs.Empty);
			}
		}

    }
}
