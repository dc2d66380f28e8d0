/*
 * Routes detector notifications to the clients through an event handler and creates clients
 * through a factory. Each handled notification is also kept as the initial report, with its mask
 * forced to NOTIFY_INITIAL. SimulateInitialReport replays that stored report through
 * HandleNotification. A session reset forgets it, so nothing from an earlier session is replayed.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.Configuration;
using MiteRia.NoiseLevelDetector.EventHandler;
namespace MiteRia.NoiseLevelDetector.ClientManager
{
    public class NLDClientManager : ClientManagerTemplate<ulong, NLDConfig, NLDClientReportEx, Calrino_NLD_Event_Notification_Payload2>, INLDClientManager
	{
		private readonly INLDClientEventHandler m_eventHandler;
        private readonly INLDClientFactory m_clientFactory;
		private Calrino_NLD_Event_Notification_Payload2? m_initialReport;
		
		public NLDClientManager(INLDClientEventHandler _eventHandler, INLDClientFactory _clientFactory, IConfigObserver<ulong, NLDConfig> _configObserver) : base(_configObserver, ServiceLogComponentsMask.NLD)
		{
			m_eventHandler = _eventHandler;
            m_clientFactory = _clientFactory;
		}

		/// <summary>
		/// Does nothing until a notification has arrived in the current session.
		/// </summary>
		public void SimulateInitialReport()
		{
            if(m_initialReport != null)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Simulating initial report.", m_mask);
                HandleNotification(m_initialReport.Value);
            }
		}

        protected override IClient<ulong, NLDConfig, NLDClientReportEx> CreateClient(ulong _clientId)
        {
            return m_clientFactory.CreateClient(_clientId);
        }

        protected override void HandleNotificationImpl(Calrino_NLD_Event_Notification_Payload2 _notification, IEnumerable<IClient<ulong, NLDConfig, NLDClientReportEx>> _clients)
        {
            // Stored before dispatch, so the kept report is the most recent notification.
            AssignInitialReport(_notification);
            m_eventHandler.HandleNotification(_notification, _clients.Cast<INLDClient>());
        }

        protected override void SessionReset()
        {
            m_initialReport = null;
            base.SessionReset();
        }

        #region intial report management

        /// <summary>
        /// With its mask set to NOTIFY_INITIAL, the replayed report can match the
        /// initial-notification branch in NLDClient.
        /// </summary>
        private void AssignInitialReport(Calrino_NLD_Event_Notification_Payload2 _notification)
        {
            _notification.nldResult.notificationMask = NLDNotificationMask.NOTIFY_INITIAL;
            m_initialReport = _notification;
        }

        #endregion
    }
}
