/*
 * Passes one NLD Payload2 notification across a set of NLD clients given with it.
 */
using MiteRia.NoiseLevelDetector.ClientManager;
using System.Collections.Generic;

namespace MiteRia.NoiseLevelDetector.EventHandler
{
    public interface INLDClientEventHandler
    {
        void HandleNotification(
            Calrino_NLD_Event_Notification_Payload2 _notification,
            IEnumerable<INLDClient> _NLDClients);
    }
}
