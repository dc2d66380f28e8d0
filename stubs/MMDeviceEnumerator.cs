// Stand-in for the Windows multimedia device enumerator (the MMDeviceEnumerator COM class), which
// Mono does not have: it keeps the registered endpoint notification clients and calls them when
// the stand-in device's endpoints change (device commands endpoint_remove/endpoint_add/endpoint_state).
namespace MiteRia.DataTypes.ComInterfaces
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using MiteRia.DataTypes.ComTypes;

    public class MMDeviceEnumerator : IMMDeviceEnumerator
    {
        private delegate void EndpointNotification(int _kind, [MarshalAs(UnmanagedType.LPWStr)] string _deviceId, DeviceState _state);

        [DllImport("ControlModule.dll")]
        private static extern void StubRegisterEndpointNotification(EndpointNotification _callback);

        private readonly List<IMMNotificationClient> m_clients = new List<IMMNotificationClient>();
        private readonly EndpointNotification m_notification;

        public MMDeviceEnumerator()
        {
            m_notification = OnEndpointNotification;
            StubRegisterEndpointNotification(m_notification);
        }

        public int RegisterEndpointNotificationCallback(IMMNotificationClient _client)
        {
            lock (m_clients)
            {
                m_clients.Add(_client);
            }
            // Returns 0 (S_OK) without checking the client, so a null client is stored. The
            // Windows enumerator rejects a null client with E_POINTER.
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

        private void OnEndpointNotification(int _kind, string _deviceId, DeviceState _state)
        {
            List<IMMNotificationClient> clients;
            lock (m_clients)
            {
                clients = new List<IMMNotificationClient>(m_clients);
            }

            foreach (var client in clients)
            {
                switch (_kind)
                {
                    case 1: client.OnDeviceAdded(_deviceId); break;
                    case 2: client.OnDeviceRemoved(_deviceId); break;
                    default: client.OnDeviceStateChanged(_deviceId, _state); break;
                }
            }
        }
    }
}
