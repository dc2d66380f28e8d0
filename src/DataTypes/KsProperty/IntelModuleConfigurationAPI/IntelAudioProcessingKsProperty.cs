/*
 * Wraps kernel-streaming property calls made through an endpoint proxy against an audio processing
 * property set. Each method builds a request descriptor addressed to the endpoint's ACA pin and
 * sends it through the proxy's get-size, get or set calls. A zero return code means success, and
 * both nonzero codes and caught exceptions become a false result with a log entry. Reads follow a
 * two-step pattern: probe for the size, allocate a buffer of exactly that many bytes, then fetch
 * the data into it. No state is kept between calls, so the methods can be called in any order.
 */
namespace MiteRia.DataTypes.KsProperty.IntelModuleConfigurationAPI
{
    using System;
    using MiteRia.Core.EndpointManagement;
    using MiteRia.Logger;

    public class IntelAudioProcessingKsProperty : IIntelAudioProcessingKsProperty
    {
        /// <summary>
        /// A reported size of zero yields true with the empty region, so success here does not
        /// imply that any data was read. When the data call fails, the out value already holds the
        /// sized buffer although false is returned.
        /// </summary>
        public bool GetSupportedModulesOnModePropertyData(IKsEndpointProxy _endpointProxy, Guid _mode,
            out ManagedMemoryRegion _propertyData)
        {
            // Set before anything can fail, so the out parameter holds a valid, empty region on
            // every return path.
            _propertyData = new ManagedMemoryRegion(new MemoryRegion());

            // Built outside the try, so an exception from GetPinId reaches the caller instead of
            // being logged and turned into false; the requested mode travels inside the
            // descriptor.
            var setKsPropertyType = new KspPinMode(_endpointProxy.GetPinId(PinType.ACA),
                KsPropertyType.Get, KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing,
                (uint)KsCalrinoAudioProcessing.IapProperty.IapPropertySupportedModulesOnMode, _mode);

            var isSucceeded = true;
            try
            {
                uint size = 0;
                // The first call only asks how many bytes the property holds; a nonzero code
                // leaves isSucceeded false and skips the data call.
                isSucceeded = _endpointProxy.KsWavePropertyGetSizeCall(setKsPropertyType, out size) == 0;
                if (isSucceeded && size > 0)
                {
                    // Sized exactly to the probe's answer and swapped in before the second call,
                    // which writes straight into this region's memory.
                    _propertyData = new ManagedMemoryRegion(new byte[size]);
                    uint returnedBytes = 0;
                    isSucceeded = _endpointProxy.KsWavePropertyCall(setKsPropertyType, _propertyData.Memory,
                        ref returnedBytes) == 0;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to get KsPinMode {setKsPropertyType}. Ex: {e}",
                    ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }

        /// <summary>
        /// Requests notifications for one module in one mode by sending _eventHandle as the payload
        /// of a set on the registration property. The module type is always IapModuleTypeDVD, and
        /// the descriptor is built outside the try, as in the getter above.
        /// </summary>
        public bool RegisterModuleEvent(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _moduleId,
            IntPtr _eventHandle)
        {
            var isSucceeded = true;

            var setKsModuleSetting = new KsCalrinoAudioProcessing.KspIapModule(_endpointProxy.GetPinId(PinType.ACA),
                KsPropertyType.Set, KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing,
                (uint)KsCalrinoAudioProcessing.IapProperty.IapPropertyModuleEventRegistration, _modeId, _moduleId,
                KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeDVD);

            try
            {
                uint returnedBytes = 0;
                // Only a zero code counts as success; returnedBytes is not read afterwards.
                isSucceeded = _endpointProxy.KsWavePropertySetCall(setKsModuleSetting, _eventHandle,
                                  ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to register module event {setKsModuleSetting}.", ServiceLogComponentsMask.AudioService);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to set KspIapModule data {setKsModuleSetting}. Ex: {e}",
                    ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }

        public bool UnregisterModuleEvent(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _moduleId,
            IntPtr _eventHandle)
        {
            var isSucceeded = true;
            try
            {
                // Mirrors registration with the unregistration property, but the descriptor is
                // built inside the try, so a GetPinId exception here is logged and returns false
                // rather than propagating.
                var setKsModuleSetting = new KsCalrinoAudioProcessing.KspIapModule(_endpointProxy.GetPinId(PinType.ACA),
                    KsPropertyType.Set, KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing,
                    (uint)KsCalrinoAudioProcessing.IapProperty.IapPropertyModuleEventUnregistration, _modeId, _moduleId,
                    KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeDVD);

                uint returnedBytes = 0;
                isSucceeded = _endpointProxy.KsWavePropertySetCall(setKsModuleSetting, _eventHandle,
                                  ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to unregister module event. {setKsModuleSetting}.",
                        ServiceLogComponentsMask.AudioService);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to set KspIapModule data. Ex: {e}",
                    ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }

        public bool ProcessingStart(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _moduleId)
        {
            var isSucceeded = true;

            // Start and stop use the processing-state property set rather than the main one, with
            // the state value itself as the property id. They send only the descriptor, with no
            // data buffer.
            var setKsModuleSetting = new KsCalrinoAudioProcessing.KspIapModule(
                _endpointProxy.GetPinId(PinType.ACA),
                KsPropertyType.Set, KsCalrinoAudioProcessingState.KSPROPSETID_IntelAudioProcessingState,
                (uint)KsCalrinoAudioProcessingState.IapProcessingStateStart, _modeId, _moduleId,
                KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeDVD);
            try
            {
                uint returnedBytes = 0;
                isSucceeded = _endpointProxy.KsWavePropertyCall(setKsModuleSetting, ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    isSucceeded = false;
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to start processing, kspIapModule: {setKsModuleSetting}.",
                        ServiceLogComponentsMask.AudioService);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to set KspPinMode data {setKsModuleSetting}. Ex: {e}",
                    ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }

        public bool ProcessingStop(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _moduleId)
        {
            var isSucceeded = true;
            // Identical to ProcessingStart apart from the stop state value.
            var setKsModuleSetting = new KsCalrinoAudioProcessing.KspIapModule(_endpointProxy.GetPinId(PinType.ACA),
                KsPropertyType.Set, KsCalrinoAudioProcessingState.KSPROPSETID_IntelAudioProcessingState,
                (uint)KsCalrinoAudioProcessingState.IapProcessingStateStop,
                _modeId, _moduleId, KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeDVD);
            try
            {
                uint returnedBytes = 0;
                isSucceeded = _endpointProxy.KsWavePropertyCall(setKsModuleSetting, ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to stop processing, kspIapModule: {setKsModuleSetting}.",
                        ServiceLogComponentsMask.AudioService);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to set KspPinMode data {setKsModuleSetting}. Ex: {e}",
                    ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }

        public bool GetModuleEventPayload(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _module,
            out byte[] _payloadData)
        {
            // Every failure path, including the caught exception, leaves this empty array in
            // _payloadData; it is replaced only after both calls succeed.
            _payloadData = new byte[] {};
            var isSucceeded = true;
            var setKsPropertyType = new KsCalrinoAudioProcessing.KspIapModule(_endpointProxy.GetPinId(PinType.ACA),
                KsPropertyType.Get, KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing,
                (uint)KsCalrinoAudioProcessing.IapProperty.IapPropertyModuleEventPayload,
                _modeId, _module, KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeDVD);
            try
            {
                uint payloadSize = 0;
                isSucceeded = _endpointProxy.KsWavePropertyGetSizeCall(setKsPropertyType, out payloadSize) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to get module event payload size, kspIapModule: {setKsPropertyType}.",
                        ServiceLogComponentsMask.AudioService);
                    return false;
                }

                // Unlike GetSupportedModulesOnModePropertyData, an empty payload counts as failure
                // here.
                if (payloadSize == 0)
                {
                    isSucceeded = false;
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"There's no event payload data, kspIapModule {setKsPropertyType}.",
                        ServiceLogComponentsMask.AudioService);
                    return false;
                }

                // The buffer is local to this call; the caller receives its contents through
                // GetDataArray once the data call succeeds.
                var memoryEventData = new ManagedMemoryRegion(new byte[payloadSize]);

                uint returnedBytes = 0;
                isSucceeded = _endpointProxy.KsWavePropertyCall(setKsPropertyType, memoryEventData.Memory,
                                  ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    isSucceeded = false;
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to get module event payload, kspIapModule {setKsPropertyType}.",
                        ServiceLogComponentsMask.AudioService);
                    return false;
                }

                _payloadData = memoryEventData.GetDataArray();
            }
            catch (Exception e)
            {
                isSucceeded = false;
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to get module event payload kspIapModule: {setKsPropertyType}. Ex: {e}",
                    ServiceLogComponentsMask.AudioService);
            }

            return isSucceeded;
        }

        /// <summary>
        /// Unlike the getters, this takes the module type from the caller. It wraps the raw value
        /// in an IapModuleParameter whose DataSize is the value's length and sends the resulting
        /// unmanaged buffer as the payload.
        /// </summary>
        public bool SetModuleParameter(IKsEndpointProxy _endpointProxy,
            KsCalrinoAudioProcessing.IapModuleType _iapModuleType,
            Guid _modeId, Guid _detectorId, uint _paramId, byte[] _paramValue)
        {
            var isSucceeded = false;
            var setKsModuleParameter = new KsCalrinoAudioProcessing.KspIapModuleParameter(
                _endpointProxy.GetPinId(PinType.ACA), _iapModuleType, KsPropertyType.Set,
                _modeId, _detectorId, _paramId);

            var setData = new KsCalrinoAudioProcessing.IapModuleParameter()
            {
                DataSize = (uint)_paramValue.Length,
                Data = _paramValue
            };

            // The descriptor, the DataSize read and this buffer are all built before the try, so a
            // null _paramValue or a failure while building the buffer throws to the caller instead
            // of returning false.
            var unmanagedMemory = setData.GetUnmanagedBuffer();
            try
            {
                uint returnedBytes = 0;
                isSucceeded = _endpointProxy.KsWavePropertyCall(setKsModuleParameter, unmanagedMemory.Memory,
                                  ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to set module parameter: {setKsModuleParameter}", ServiceLogComponentsMask.AudioService);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to module parameter {setKsModuleParameter}. Ex: {e}", ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }

        /// <summary>
        /// Reads a parameter whose reply starts with a 4-byte length prefix followed by that many
        /// value bytes; only the value bytes are returned.
        /// </summary>
        public bool GetModuleParameter(IKsEndpointProxy _endpointProxy,
            KsCalrinoAudioProcessing.IapModuleType _iapModuleType,
            Guid _modeId, Guid _detectorId, uint _paramId, out byte[] _paramValue)
        {
            _paramValue = new byte[] { };
            bool isSucceeded;
            var setKsModuleParameter = new KsCalrinoAudioProcessing.KspIapModuleParameter(
                _endpointProxy.GetPinId(PinType.ACA), _iapModuleType, KsPropertyType.Get,
                _modeId, _detectorId, _paramId);

            try
            {
                uint getPayloadDataSize = 0;
                // A failed probe and a zero size both end with false and the empty array from the
                // first line.
                isSucceeded = _endpointProxy.KsWavePropertyGetSizeCall(setKsModuleParameter, out getPayloadDataSize) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Could not get parameter data for: {setKsModuleParameter}", ServiceLogComponentsMask.AudioService);
                    return false;
                }

                if (getPayloadDataSize == 0)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"There's no parameter data for: {setKsModuleParameter}", ServiceLogComponentsMask.AudioService);
                    return false;
                }

                var memoryEventData = new ManagedMemoryRegion(new byte[getPayloadDataSize]);

                uint returnedBytes = 0;
                isSucceeded = _endpointProxy.KsWavePropertyCall(setKsModuleParameter, memoryEventData.Memory,
                                  ref returnedBytes) == 0;
                if (!isSucceeded)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to get module parameter: {setKsModuleParameter}", ServiceLogComponentsMask.AudioService);
                    return false;
                }

                // Marshal.ReadInt32 reads the prefix from the start of the filled buffer in the
                // machine's byte order.
                var dataSize = System.Runtime.InteropServices.Marshal.ReadInt32(memoryEventData.Memory.Data);
                // The prefix may not claim more bytes than remain after it. With a reported size
                // of 12, a length of up to 8 is accepted and 9 is rejected.
                if (dataSize > (getPayloadDataSize - 4))
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"DataSize exceeds the buffer length.", ServiceLogComponentsMask.EndpointManager);
                    return false;
                }

                _paramValue = new byte[dataSize];
                // Copying starts 4 bytes in to skip the prefix, so for a length of 8 the bytes at
                // offsets 4 through 11 end up in _paramValue.
                System.Runtime.InteropServices.Marshal.Copy(
                    IntPtr.Add(memoryEventData.Memory.Data, 4),
                    _paramValue, 0, dataSize);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to get module parameter {setKsModuleParameter}. Ex: {e}", ServiceLogComponentsMask.AudioService);
                isSucceeded = false;
            }

            return isSucceeded;
        }
    }
}
