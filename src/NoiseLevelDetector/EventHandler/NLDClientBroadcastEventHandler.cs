/*
 * Passes each noise-level event to every client as an NLDClientReportEx, flagged by whether the
 * level rose above the last value passed on. Only one baseline value is kept, shared by all
 * clients of this handler.
 */
using System;
using System.Collections.Generic;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.ClientManager;

namespace MiteRia.NoiseLevelDetector.EventHandler
{
    public class NLDClientBroadcastEventHandler : INLDClientEventHandler
    {
        /// <summary>
        /// Level in mBA from the previous notification, used as the baseline for the isDifferent
        /// flag.
        /// </summary>
        private uint m_lastNotifiedValue_mBA;

        public NLDClientBroadcastEventHandler()
        {
            m_lastNotifiedValue_mBA = 0 ;   // start from 0 in order to send a notification for the first read value
        }

        public void HandleNotification(Calrino_NLD_Event_Notification_Payload2 _notification, IEnumerable<INLDClient> _NLDClients)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Received notification: {0}", _notification), ServiceLogComponentsMask.NLD);
            // The flag is true only for a strict increase. For example, with a baseline of 0 a
            // reading of 45000 gives true; a later 40000 gives false and becomes the new baseline,
            // so 41000 then gives true.
            Boolean isDifferent = (_notification.nldResult.currentNoiseLevel_mBA > m_lastNotifiedValue_mBA);

            NLDClientReportEx notification = new NLDClientReportEx(_notification, isDifferent);

            // Taken from the built report, so the baseline moves down as well as up.
            m_lastNotifiedValue_mBA = notification.Report.currentNoiseLevel_mBA;

            foreach (INLDClient client in _NLDClients)
            {
                client.HandleNotification(notification);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Notification handled.", ServiceLogComponentsMask.NLD);
        }
    }
}
