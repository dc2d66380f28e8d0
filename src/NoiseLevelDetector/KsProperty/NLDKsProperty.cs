/*
 * Sends the noise level detector's kernel-streaming property requests through the endpoint proxy.
 * Each method fills a property header with a set GUID, a property id, a GET or SET flag, the
 * proxy's NLD pin id and the mode GUID, plus module fields where needed. It wraps that header and
 * the data in PtrToStructSafeHandle and passes both to KsWavePropertyCall. Nonzero return codes
 * and exceptions are logged and turned into CALRINO_NLDAPI_STATUS values. The two read methods
 * first ask KsWavePropertyGetSizeCall for the size, then allocate a buffer of exactly that many
 * bytes and repeat the call to fill it.
 */
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.DataTypes.KsProperty;
using static MiteRia.DataTypes.KsProperty.KsCalrinoAudioProcessing;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.DataTypes;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.NoiseLevelDetector.KsProperty
{
    /// <summary>
    /// Holds no fields, so each call depends only on the proxy and arguments passed to it; nothing
    /// here enforces an order between arming, event registration and payload reads.
    /// </summary>
    public class NLDKsProperty : INLDKsProperty
    {
        /// <summary>
        /// Sends the arm SET for one mode, passing the mode GUID both in the header and as the data
        /// buffer. Returns SUCCESS, OPERATION_ALREADY_DONE for one specific return code, or
        /// GENERIC_FAILURE for any other nonzero code or any exception.
        /// </summary>
        public CALRINO_NLDAPI_STATUS NLDArm(IKsEndpointProxy _endpointProxy, Guid _modeId)
        {
            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            try
            {
                // Receives the byte count reported by the call; it is not examined afterwards.
                uint bytes = 0;

                // Mode data
                var dataBlob = new PtrToStructSafeHandle<Guid>( _modeId );

                // The property itself
                KspIapModule propertyData = new KspIapModule();
                // Arm and disarm use the property set from NLDGuids, while every other method in
                // this class uses KSPROPSETID_IntelAudioProcessing.
                propertyData.KspPinModeProperty.KspPin.Property.Set = NLDGuids.IntelNLDPropertySetId;
                propertyData.KspPinModeProperty.KspPin.Property.Id = (UInt32)NLDPropertyIds.KsPropertyIntelNLDArm;
                propertyData.KspPinModeProperty.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_SET;
                // The pin id is looked up from the proxy on every call rather than cached.
                propertyData.KspPinModeProperty.KspPin.PinId = _endpointProxy.GetPinId(PinType.NLD);
                propertyData.KspPinModeProperty.Mode = _modeId;
                var propertyDataBlob = new PtrToStructSafeHandle<KspIapModule>( propertyData );

                // The header buffer is sized as a whole KspIapModule even though ModuleId and
                // ModuleType keep their default values here; the data buffer is exactly one Guid,
                // 16 bytes.
                uint result_ = _endpointProxy.KsWavePropertyCall( propertyDataBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspIapModule ) ),
                    dataBlob.DangerousGetHandle(),
                    (UInt32)Marshal.SizeOf( typeof( Guid ) ),
                    ref bytes );

                // This one code is reported as OPERATION_ALREADY_DONE and is not logged, so a
                // repeated arm is not recorded as an error.
                if( result_ == 0x800704DF )
                {
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_ALREADY_DONE;
                }
                else if( result_ > 0 )
                {
                    // result_ is unsigned, so every other nonzero return lands here and is logged
                    // in hex together with the mode GUID.
                    AudioServiceLogger.Instance.LogErrorMessage( $"Failed arm NLD with guid {_modeId}, result: 0x{result_:X}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch( Exception _exception )
            {
                // Everything from the pin lookup to the call sits inside the try, so no exception
                // leaves this method.
                AudioServiceLogger.Instance.LogErrorMessage( "NLD arm has thrown exception. Ex msg: " + _exception.ToString(),
                    ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }

        /// <summary>
        /// Mirrors NLDArm with the disarm property id. A different specific return code is treated
        /// as already done.
        /// </summary>
        public CALRINO_NLDAPI_STATUS NLDDisarm(IKsEndpointProxy _endpointProxy, Guid _modeId)
        {
            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            try
            {
                uint bytes = 0;

                // Mode data
                var dataBlob = new PtrToStructSafeHandle<Guid>( _modeId );

                // The property itself
                KspIapModule propertyData = new KspIapModule();
                propertyData.KspPinModeProperty.KspPin.Property.Set = NLDGuids.IntelNLDPropertySetId;
                propertyData.KspPinModeProperty.KspPin.Property.Id = (UInt32)NLDPropertyIds.KsPropertyIntelNLDDisarm;
                propertyData.KspPinModeProperty.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_SET;
                propertyData.KspPinModeProperty.KspPin.PinId = _endpointProxy.GetPinId( PinType.NLD );
                propertyData.KspPinModeProperty.Mode = _modeId;
                var propertyDataBlob = new PtrToStructSafeHandle<KspIapModule>( propertyData );

                uint result_ = _endpointProxy.KsWavePropertyCall( propertyDataBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspIapModule ) ),
                    dataBlob.DangerousGetHandle(),
                    (UInt32)Marshal.SizeOf( typeof( Guid ) ),
                    ref bytes );

                // This code differs from the one NLDArm accepts. Only this value maps to
                // OPERATION_ALREADY_DONE for disarm.
                if( result_ == 0x8007056B )
                {
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_ALREADY_DONE;
                }
                else if( result_ > 0 )
                {
                    AudioServiceLogger.Instance.LogErrorMessage( $"Failed disarm NLD with guid {_modeId}, result: 0x{result_:X}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch( Exception _exception )
            {
                AudioServiceLogger.Instance.LogErrorMessage( "NLD disarm has thrown exception. Ex msg: " + _exception.ToString(),
                    ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }

        /// <summary>
        /// Reads the module list for one mode as raw bytes into _propertyData. It does this in two
        /// calls: a size query, then a read into a buffer of that size.
        /// </summary>
        public CALRINO_NLDAPI_STATUS GetNLDModeCapabilities(IKsEndpointProxy _endpointProxy, Guid _modeId, out ManagedMemoryRegion _propertyData)
        {
            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            // _propertyData is given an empty region before anything can fail, so the out
            // parameter is assigned on every path, including exceptions.
            _propertyData = new ManagedMemoryRegion( new MemoryRegion() );

            // This request carries only the pin and mode, not module fields. It is built outside
            // the try, so an exception from GetPinId here reaches the caller instead of becoming a
            // status.
            KspPinMode pinMode = new KspPinMode();
            pinMode.KspPin.Property.Set = KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing;
            pinMode.KspPin.Property.Id = (UInt32)KsCalrinoAudioProcessing.KSPPROPERTYIAP.KSPROPERTY_IAP_MODULES;
            pinMode.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_GET;
            pinMode.KspPin.PinId = _endpointProxy.GetPinId( PinType.NLD );
            pinMode.Mode = _modeId;
            PtrToStructSafeHandle<KspPinMode> pinModeBlob = new PtrToStructSafeHandle<KspPinMode>( pinMode );

            try
            {
                // bytes receives the size the driver reports for the property; a nonzero
                // sizeResult means the query itself failed.
                var sizeResult = _endpointProxy.KsWavePropertyGetSizeCall( pinModeBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspPinMode ) ),
                    out uint bytes );
                if( sizeResult > 0 )
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to get NLD capabilities ks property size. Result: {sizeResult:X}, property size: {bytes}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
                else if( bytes == 0 )
                {
                    // A zero size is only logged. result stays SUCCESS and _propertyData is still
                    // the empty region from the start, so callers see success with no data.
                    AudioServiceLogger.Instance.LogErrorMessage( $"No modules supported on pin: {pinMode.KspPin.PinId}, with mode: {_modeId}",
                        ServiceLogComponentsMask.NLD );
                }
                else
                {
                    uint outputBytes = 0;
                    // The buffer matches the reported size exactly; for example, a reported 48
                    // gives a 48-byte region that the next call fills.
                    _propertyData = new ManagedMemoryRegion( new byte[ bytes ] );

                    var result_ = _endpointProxy.KsWavePropertyCall( pinModeBlob.DangerousGetHandle(),
                        (uint)Marshal.SizeOf( typeof( KspPinMode ) ),
                        _propertyData.Memory.Data, _propertyData.Memory.Size, ref outputBytes );
                    // Success needs a zero return and a completely filled buffer. If 40 of 48
                    // bytes come back, the result is GENERIC_FAILURE, but _propertyData still
                    // holds the 48-byte region.
                    if( result_ > 0 || outputBytes != _propertyData.Memory.Size )
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(
                            $"Failed to get NLD capabilities ks property. Result: {result_:X}, property size: {bytes}",
                            ServiceLogComponentsMask.NLD );
                        result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                    }
                }
            }
            catch( Exception _ex )
            {
                AudioServiceLogger.Instance.LogErrorMessage( "Failed to get NLD capabilities. Ex: " + _ex.ToString(),
                    ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }

        /// <summary>
        /// Asks the driver to start detection on one NLD module for a mode and hands it the event
        /// handle it should use. The header is built outside the try, so a throwing GetPinId
        /// propagates to the caller.
        /// </summary>
        public CALRINO_NLDAPI_STATUS NLDModuleRegisterEvent(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _module, IntPtr _eventHandle)
        {
            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            // The property itself
            KspIapModule propertyData = new KspIapModule();
            propertyData.KspPinModeProperty.KspPin.Property.Set = KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing;
            propertyData.KspPinModeProperty.KspPin.Property.Id = (UInt32)KsCalrinoAudioProcessing.KSPPROPERTYIAP.KSPROPERTY_IAP_DETECT;
            propertyData.KspPinModeProperty.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_SET;
            propertyData.KspPinModeProperty.KspPin.PinId = _endpointProxy.GetPinId( PinType.NLD );
            propertyData.KspPinModeProperty.Mode = _modeId;
            // ModuleId and the fixed NLD module type identify which module the detect request
            // targets within the pin and mode.
            propertyData.ModuleId = _module;
            propertyData.ModuleType = (uint)KsCalrinoAudioProcessing.IapModuleType.MODULE_TYPE_NLD;
            var propertyDataBlob = new PtrToStructSafeHandle<KspIapModule>( propertyData );

            // The data buffer holds the handle value itself and is sized as IntPtr, so its length
            // is 4 or 8 bytes depending on process bitness.
            var eventHandlePropertyData = new PtrToStructSafeHandle<IntPtr>( _eventHandle );

            try
            {
                // Filled by the call but never read; only the return code decides the result.
                UInt32 nBytes = 0;
                var result_ = _endpointProxy.KsWavePropertyCall( propertyDataBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspIapModule ) ),
                    eventHandlePropertyData.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( IntPtr ) ),
                    ref nBytes );
                if( result_ > 0 )
                {
                    AudioServiceLogger.Instance.LogErrorMessage( $"Failed to register for NLD event. Result: {result_:X}",
                            ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch( Exception ex )
            {
                AudioServiceLogger.Instance.LogErrorMessage( "Failed to register for NLD event. Ex: " + ex.ToString(),
                        ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }

        /// <summary>
        /// Same request shape as NLDModuleRegisterEvent, with the stop-detect property id and the
        /// same handle passed as data.
        /// </summary>
        public CALRINO_NLDAPI_STATUS NLDModuleUnregisterEvent(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _module, IntPtr _eventHandle)
        {
            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            // The property itself
            KspIapModule propertyData = new KspIapModule();
            propertyData.KspPinModeProperty.KspPin.Property.Set = KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing;
            propertyData.KspPinModeProperty.KspPin.Property.Id = (UInt32)KsCalrinoAudioProcessing.KSPPROPERTYIAP.KSPROPERTY_IAP_STOPDETECT;
            propertyData.KspPinModeProperty.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_SET;
            propertyData.KspPinModeProperty.KspPin.PinId = _endpointProxy.GetPinId( PinType.NLD );
            propertyData.KspPinModeProperty.Mode = _modeId;
            propertyData.ModuleId = _module;
            propertyData.ModuleType = (uint)KsCalrinoAudioProcessing.IapModuleType.MODULE_TYPE_NLD;
            var propertyDataBlob = new PtrToStructSafeHandle<KspIapModule>( propertyData );

            var eventHandlePropertyData = new PtrToStructSafeHandle<IntPtr>( _eventHandle );

            try
            {
                UInt32 nBytes = 0;
                var result_ = _endpointProxy.KsWavePropertyCall( propertyDataBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspIapModule ) ),
                    eventHandlePropertyData.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( IntPtr ) ),
                    ref nBytes );
                if( result_ > 0 )
                {
                    AudioServiceLogger.Instance.LogErrorMessage( $"Failed to unregister for NLD event. Result: {result_:X}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch( Exception ex )
            {
                AudioServiceLogger.Instance.LogErrorMessage( "Failed to unregister for NLD event. Ex: " + ex.ToString(),
                        ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }

        /// <summary>
        /// Reads the latest event payload of one NLD module. It queries the size, reads the bytes,
        /// then picks between two payload layouts using the header's DataSize.
        /// </summary>
        public CALRINO_NLDAPI_STATUS NLDGetPayload(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _module, out Calrino_NLD_Event_Notification_Payload2 _payloadData)
        {
            // _payloadData starts as a default struct, so every failure path returns it zeroed.
            _payloadData = new Calrino_NLD_Event_Notification_Payload2();

            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            // The property to GET the size of payload
            KspIapModule propertyData = new KspIapModule();
            propertyData.KspPinModeProperty.KspPin.Property.Set = KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing;
            propertyData.KspPinModeProperty.KspPin.Property.Id = (UInt32)KsCalrinoAudioProcessing.KSPPROPERTYIAP.KSPROPERTY_IAP_GETPAYLOAD;
            propertyData.KspPinModeProperty.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_GET;
            propertyData.KspPinModeProperty.KspPin.PinId = _endpointProxy.GetPinId( PinType.NLD );
            propertyData.KspPinModeProperty.Mode = _modeId;
            propertyData.ModuleId = _module;
            propertyData.ModuleType = (uint)KsCalrinoAudioProcessing.IapModuleType.MODULE_TYPE_NLD;
            // The same header buffer serves both the size query and the read that follows.
            var propertyDataBlob = new PtrToStructSafeHandle<KspIapModule>( propertyData );

            try
            {
                // Get the property size
                var sizeResult = _endpointProxy.KsWavePropertyGetSizeCall( propertyDataBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspIapModule ) ),
                    out uint bytes );
                if( sizeResult > 0 )
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to get NLD payload ks property size. Result: {sizeResult:X}, property size: {bytes}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
                else if( bytes == 0 )
                {
                    // Unlike GetNLDModeCapabilities, a zero size counts as a failure here.
                    AudioServiceLogger.Instance.LogErrorMessage( $"No modules supported on pin: {propertyData.KspPinModeProperty.KspPin.PinId}, with mode: {_modeId}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
                else
                {
                    // The buffer holds exactly the reported byte count and is passed to the read
                    // with that same count.
                    ManagedMemoryRegion outputBytes = new ManagedMemoryRegion( new byte[ bytes ] );
                    var unused = 0u;
                    var sizeResult2 = _endpointProxy.KsWavePropertyCall( propertyDataBlob.DangerousGetHandle(),
                        (uint)Marshal.SizeOf( typeof( KspIapModule ) ),
                        outputBytes.Memory.Data, bytes, ref unused );
                    if( sizeResult2 > 0 )
                    {
                        // Throwing moves control to the catch below, which logs and returns
                        // GENERIC_FAILURE with _payloadData still default.
                        throw new InvalidOperationException(
                            $"Failed to get NLD payload. Result: {sizeResult2:X}" );
                    }

                    // The header is read from the start of the buffer, and its DataSize alone
                    // decides which layout follows.
                    IapModuleEventPayloadHeader payloadHeader =
                        Marshal.PtrToStructure<IapModuleEventPayloadHeader>( outputBytes.Memory.Data );
                    // A DataSize below 116 matches neither layout and is rejected through the
                    // catch below.
                    if( payloadHeader.DataSize < 116 )
                    {
                        throw new InvalidOperationException( $"Unexpected structure size {outputBytes.Memory.Size}" );
                    }
                    else if( payloadHeader.DataSize == 116 )
                    {
                        // OLD structure because size is 116, before version and mask was added
                        AudioServiceLogger.Instance.LogErrorMessage( $"Old NLD event payload structure detected.",
                            ServiceLogComponentsMask.AudioService );
                        // In the older layout the payload starts right after the header. Its
                        // address is the buffer start advanced by Marshal.SizeOf of
                        // IapModuleEventPayloadHeader.
                        var tempPayload = Marshal.PtrToStructure<Calrino_NLD_Event_Notification_Payload>(
                            IntPtr.Add( outputBytes.Memory.Data,
                            Marshal.SizeOf<IapModuleEventPayloadHeader>() ) );
                        _payloadData.payloadHeader = tempPayload.payloadHeader;
                        // The older layout has no version or mask. Version 0 and the
                        // threshold-crossing mask are filled in, so callers see the same fields
                        // for both layouts.
                        _payloadData.nldResult.version = new NoiseLevelDetectorOutputVersion( 0 );
                        _payloadData.nldResult.notificationMask = NLDNotificationMask.NOTIFY_THRESHOLD_CROSSING_MASK;
                        _payloadData.nldResult.currentNoiseLevel_mBA = tempPayload.nldResult.currentNoiseLevel_mBA;
                        _payloadData.nldResult.crossedNoiseThreshold_mBA = tempPayload.nldResult.detectedNoiseThresholdIdx;
                    }
                    else // NEW structure, because the size is above 116 it has version and mask
                    {
                        // In the newer layout the whole buffer, header included, is read as
                        // Calrino_NLD_Event_Notification, and only its NldPayload is returned.
                        var tempPayload = Marshal.PtrToStructure<Calrino_NLD_Event_Notification>( outputBytes.Memory.Data );
                        AudioServiceLogger.Instance.LogErrorMessage( $"{tempPayload}",
                            ServiceLogComponentsMask.AudioService );
                        _payloadData = tempPayload.NldPayload;
                    }
                }
            }
            catch( Exception _ex )
            {
                AudioServiceLogger.Instance.LogErrorMessage( "Failed to get NLD payload. Ex: " + _ex.ToString(),
                    ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }

        /// <summary>
        /// Sets one parameter on a module. Unlike the other module requests, the module type comes
        /// from the caller instead of being fixed to NLD.
        /// </summary>
        public CALRINO_NLDAPI_STATUS NLDConfigure(IKsEndpointProxy _endpointProxy, Guid _modeId, Guid _module,
            KsCalrinoAudioProcessing.IapModuleType _moduleType, uint _parameterID, byte[] _data)
        {
            CALRINO_NLDAPI_STATUS result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            // The property itself
            KspIapModuleParameter propertyData = new KspIapModuleParameter();
            propertyData.KspPinModeProperty.KspPin.Property.Set = KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing;
            propertyData.KspPinModeProperty.KspPin.Property.Id = (UInt32)KsCalrinoAudioProcessing.KSPPROPERTYIAP.KSPROPERTY_IAP_PARAMETER;
            propertyData.KspPinModeProperty.KspPin.Property.Flags = KsCalrinoAudioProcessing.KSPROPERTY_TYPE_SET;
            propertyData.KspPinModeProperty.KspPin.PinId = _endpointProxy.GetPinId( PinType.NLD );
            propertyData.KspPinModeProperty.Mode = _modeId;
            propertyData.Module = _module;
            propertyData.ModuleType = (uint)_moduleType;
            propertyData.ParameterId = _parameterID;
            propertyData.NonVolatile = false;
            // The header is marshaled before the try, so an exception from GetPinId or the
            // marshaling reaches the caller instead of becoming a status.
            var propertyDataBlob = new PtrToStructSafeHandle<KspIapModuleParameter>( propertyData );

            try
            {
                // _data is wrapped in IapModuleParameter, whose unmanaged buffer supplies the data
                // pointer and size for the call. Building it inside the try turns any failure into
                // GENERIC_FAILURE.
                var dataRegion = new KsCalrinoAudioProcessing.IapModuleParameter( _data );

                var unused = 0u;
                var sizeResult2 = _endpointProxy.KsWavePropertyCall( propertyDataBlob.DangerousGetHandle(),
                    (uint)Marshal.SizeOf( typeof( KspIapModuleParameter ) ),
                    dataRegion.GetUnmanagedBuffer().Memory.Data,
                    dataRegion.GetUnmanagedBuffer().Memory.Size,
                    ref unused );
                // Any nonzero return is logged in hex and reported as GENERIC_FAILURE; no code is
                // treated as already done here.
                if( sizeResult2 > 0 )
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Failed to set NLD configuration. Result: {sizeResult2:X}",
                        ServiceLogComponentsMask.NLD );
                    result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch( Exception _ex )
            {
                AudioServiceLogger.Instance.LogErrorMessage( "Failed to set NLD configuration. Ex: " + _ex.ToString(),
                    ServiceLogComponentsMask.NLD );
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            return result;
        }
    }
}
