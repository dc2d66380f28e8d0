namespace MiteRia.EndpointTracking
{
    using MiteRia.DataTypes;
    using MiteRia.DataTypes.ComInterfaces;
    using MiteRia.DataTypes.ComTypes;

    /// <summary>
    /// Receives endpoint changes from the device enumerator and queues them on the endpoint action
    /// scheduler, which hands them to the endpoint manager and features on its own thread.
    /// </summary>
    public class MMNotificationClient : IMMNotificationClient
    {
        private readonly IEndpointActionScheduler m_scheduler;

        public MMNotificationClient(IEndpointActionScheduler _scheduler)
        {
            m_scheduler = _scheduler;
        }

        public void OnDeviceStateChanged(string _deviceId, DeviceState _newState)
        {
            m_scheduler.Schedule(DeviceEventType.DeviceStateChanged, new ExtendedDeviceEventInfo(_deviceId, _newState));
        }

        public void OnDeviceAdded(string _deviceId)
        {
            m_scheduler.Schedule(DeviceEventType.DeviceAdded, new DeviceEventInfo(_deviceId));
        }

        public void OnDeviceRemoved(string _deviceId)
        {
            m_scheduler.Schedule(DeviceEventType.DeviceRemoved, new DeviceEventInfo(_deviceId));
        }
    }
}
