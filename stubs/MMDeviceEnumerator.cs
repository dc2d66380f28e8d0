// Stand-in for the Windows multimedia device enumerator (the MMDeviceEnumerator COM class), which
// Mono does not have: it keeps the registered endpoint notification clients.
namespace MiteRia.DataTypes.ComInterfaces
{
    using System.Collections.Generic;

    public class MMDeviceEnumerator : IMMDeviceEnumerator
    {
        private readonly List<IMMNotificationClient> m_clients = new List<IMMNotificationClient>();

        public int RegisterEndpointNotificationCallback(IMMNotificationClient _client)
        {
            lock (m_clients)
            {
                m_clients.Add(_client);
            }
            return 0;
        }

        public int UnregisterEndpointNotificationCallback(IMMNotificationClient _client)
        {
            lock (m_clients)
            {
                m_clients.Remove(_client);
            }
            return 0;
        }
    }
}
