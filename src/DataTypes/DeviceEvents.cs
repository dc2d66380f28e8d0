using System;
using MiteRia.DataTypes.ComTypes;

namespace MiteRia.DataTypes
{
    /// <summary>
    /// The endpoint a queued event is about.
    /// </summary>
    public class DeviceEventInfo
    {
        public DeviceEventInfo(string _deviceId)
        {
            DeviceId = _deviceId;
        }

        public string DeviceId { get; }
    }

    /// <summary>
    /// Event information of a state change, carrying the new state.
    /// </summary>
    public class ExtendedDeviceEventInfo : DeviceEventInfo
    {
        public ExtendedDeviceEventInfo(string _deviceId, DeviceState _newState) : base(_deviceId)
        {
            NewState = _newState;
        }

        public DeviceState NewState { get; }
    }

    /// <summary>
    /// One queued endpoint event.
    /// </summary>
    public class DeviceEventEntry
    {
        public DeviceEventEntry(DeviceEventType _eventType, DeviceEventInfo _info)
        {
            EventType = _eventType;
            Info = _info;
        }

        public DeviceEventType EventType { get; }

        public DeviceEventInfo Info { get; }
    }

    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(string _deviceId)
        {
            DeviceId = _deviceId;
        }

        public string DeviceId { get; }
    }

    public class DeviceStateChangedEventArgs : DeviceEventArgs
    {
        public DeviceStateChangedEventArgs(string _deviceId, DeviceState _deviceState) : base(_deviceId)
        {
            DeviceState = _deviceState;
        }

        public DeviceState DeviceState { get; }
    }
}
