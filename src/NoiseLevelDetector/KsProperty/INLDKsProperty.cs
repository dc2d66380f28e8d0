namespace MiteRia.NoiseLevelDetector.KsProperty
{
    using MiteRia.Core.EndpointManagement;
    using MiteRia.DataTypes;
    using static MiteRia.DataTypes.KsProperty.KsCalrinoAudioProcessing;
    using System;

    /// <summary>
    /// NLD Ks property.
    /// </summary>
    public interface INLDKsProperty
    {
        /// <summary>
        /// Kernel streaming property calls to the noise level detector on one endpoint. Each call
        /// names the endpoint and the mode id, and the module calls also name the module id. Every
        /// call reports its outcome as a status code, and only SUCCESS means success. The
        /// capability data comes back as a managed memory region through an out parameter, and
        /// NLDGetPayload writes the payload through an out parameter too. The value of an out
        /// parameter after a failure is not specified here. Arm uses property id zero and disarm
        /// uses id one. NLDConfigure sends its byte array as the configuration blob together with
        /// the module type and the parameter id. The event handle passed to NLDModuleRegisterEvent
        /// must later be passed to NLDModuleUnregisterEvent for the same endpoint, mode and module,
        /// so that the same registration is undone. A second registration of an event may be
        /// answered with EVENT_ALREADY_REGISTERED, and an operation that was already done may be
        /// answered with OPERATION_ALREADY_DONE.
        /// </summary>
        CALRINO_NLDAPI_STATUS GetNLDModeCapabilities(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId,
            out ManagedMemoryRegion _propertyData);

        /// <summary>
        /// NLDs the detector  arm.
        /// </summary>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        /// <param name="_modeId">The mode identifier.</param>
        CALRINO_NLDAPI_STATUS NLDArm(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId);

        /// <summary>
        /// NLDs the detector  disarm.
        /// </summary>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        /// <param name="_modeId">The mode identifier.</param>
        CALRINO_NLDAPI_STATUS NLDDisarm(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId);

        /// <summary>
        /// NLDs the get payload.
        /// </summary>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        /// <param name="_modeId">The mode identifier.</param>
        /// <param name="_module">The module.</param>
        /// <param name="_payloadData">The payload data.</param>
        CALRINO_NLDAPI_STATUS NLDGetPayload(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId,
            Guid _module,
            out Calrino_NLD_Event_Notification_Payload2 _payloadData);

        /// <summary>
        /// NLDs the configure.
        /// </summary>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        /// <param name="_modeId">The mode identifier.</param>
        /// <param name="_module">The module.</param>
        /// <param name="_moduleType">Type of the module.</param>
        /// <param name="_parameterID">The parameter identifier.</param>
        /// <param name="_data">The data.</param>
        CALRINO_NLDAPI_STATUS NLDConfigure(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId,
            Guid _module,
            IapModuleType _moduleType,
            UInt32 _parameterID,
            byte[] _data);

        /// <summary>
        /// NLDs the module register event.
        /// </summary>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        /// <param name="_modeId">The mode identifier.</param>
        /// <param name="_module">The module.</param>
        /// <param name="_eventHandle">The event handle.</param>
        CALRINO_NLDAPI_STATUS NLDModuleRegisterEvent(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId,
            Guid _module,
            IntPtr _eventHandle);

        /// <summary>
        /// NLDs the module unregister event.
        /// </summary>
        /// <param name="_endpointProxy">The endpoint proxy.</param>
        /// <param name="_modeId">The mode identifier.</param>
        /// <param name="_module">The module.</param>
        /// <param name="_eventHandle">The event handle.</param>
        CALRINO_NLDAPI_STATUS NLDModuleUnregisterEvent(
            IKsEndpointProxy _endpointProxy,
            Guid _modeId,
            Guid _module,
            IntPtr _eventHandle);
    }
}
