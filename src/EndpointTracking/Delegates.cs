namespace MiteRia.EndpointTracking
{
    using MiteRia.DataTypes;

    /// <summary>
    /// Handles events regarding endpoint devices
    /// </summary>
    /// <param name="_sender">Sender object reference</param>
    /// <param name="_e">Device Event data</param>
    public delegate void DeviceEventHandler(object _sender, DeviceEventArgs _e);

    /// <summary>
    /// Handles events regarding state change in endpoint devices
    /// </summary>
    /// <param name="_sender">Sender object reference</param>
    /// <param name="_e">Device Event data</param>
    public delegate void DeviceStateChangedEventHandler(object _sender, DeviceStateChangedEventArgs _e);
}
