namespace MiteRia.Core.EndpointManagement
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using MiteRia.DataTypes;
    using MiteRia.DataTypes.ComTypes;

    /// <summary>
    /// Provides access to the endpoint and all its pins.
    /// Provides methods for making KS property calls to the endpoint and its pins.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1040:AvoidEmptyInterfaces",
        Justification = "This interface provides legacy connection to enpoint KS properties - enforcement relaxed")]
    public interface IKsEndpointProxy
    {
        /// <summary>
        /// These properties describe the endpoint as it was when last updated.
        /// </summary>
        string FriendlyName { get; }

        string DeviceId { get; }

        bool IsIntegratedArray { get; }

        bool IsSpeechModeSupported { get; }

        bool IsActive { get; }

        /// <summary>
        /// This event is raised whenever endpoint device state changes.
        /// Subscribers of this event may need to make endpoint KS calls (KsWavePropertyCall) in the event handler.
        /// </summary>
        event EventHandler EndpointUnavailable;

        /// <summary>
        /// Maps a pin kind to the pin id used in KS calls.
        /// </summary>
        uint GetPinId(PinType _pinType);

        #region Raw KS property calls

        /// <summary>
        /// KS calls go to the wave filter and return a status code.
        /// </summary>
        uint KsWavePropertyCall(IntPtr _ksProperty, uint _propertySize, IntPtr _propertyData,
            uint _propertyDataSize, ref uint _bytesReturned);

        uint KsWavePropertyCall<KsPropertyType>(KsPropertyType _ksProperty, MemoryRegion _propertyData,
            ref uint _bytesReturned);

        uint KsWavePropertyCall<KsPropertyType>(KsPropertyType _ksProperty, ref uint _bytesReturned);

        uint KsWavePropertyGetSizeCall(IntPtr _ksProperty, uint _propertySize, out uint _propertyDataSize);

        uint KsWavePropertyGetSizeCall<KsPropertyType>(KsPropertyType _ksProperty, out uint _requiredSize);

        uint KsWavePropertySetCall<KsPropertyType, PropertyDataType>(KsPropertyType _ksProperty,
            PropertyDataType _propertyData, ref uint _bytesReturned);

        #endregion
    }

    /// <summary>
    /// Adds ways to update the proxy after a device change.
    /// </summary>
    public interface IKsEndpointProxyEx : IKsEndpointProxy
    {
        void UpdateDeviceState(DeviceState _state);
        void UpdateEndpointProxy(EndpointProxy _endpoint);
    }

    public interface IKsEndpointProxyExFactory
    {
        /// <summary>
        /// Wraps a raw proxy so it can be updated in place.
        /// </summary>
        IKsEndpointProxyEx Create(EndpointProxy _proxy);
    }

    /// <summary>
    /// These are the pin kinds that GetPinId can look up.
    /// </summary>
    public enum PinType : short
    {
        ACA,
        NLD
    }
}
