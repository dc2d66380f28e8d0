using MiteRia.DataTypes.ComTypes;

namespace MiteRia.DataTypes.ComInterfaces
{
    /// <summary>
    /// Endpoint change callbacks that the device enumerator calls.
    /// </summary>
    public interface IMMNotificationClient
    {
        void OnDeviceStateChanged(string _deviceId, DeviceState _newState);

        void OnDeviceAdded(string _deviceId);

        void OnDeviceRemoved(string _deviceId);
    }

    /// <summary>
    /// The multimedia device enumerator, as far as the service uses it: endpoint change callbacks.
    /// </summary>
    public interface IMMDeviceEnumerator
    {
        int RegisterEndpointNotificationCallback(IMMNotificationClient _client);

        int UnregisterEndpointNotificationCallback(IMMNotificationClient _client);
    }
}
