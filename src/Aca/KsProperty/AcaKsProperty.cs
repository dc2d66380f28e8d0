/*
 * Sends kernel-streaming property requests for the ACA pin of an endpoint through
 * IKsEndpointProxy. Each method fills a KspPin-based header with a property set, id, flags and the
 * pin id from GetPinId(PinType.ACA), copies it into native memory with PtrToStructSafeHandle and
 * passes its pointer and size to the proxy. Arm and disarm send a mode GUID as the data buffer.
 * The capability query first asks for the data size and then reads exactly that many bytes.
 * Failures are logged and turned into AcaStatusError instead of being thrown, except for errors
 * raised before the try block in the capability query.
 */
using FenmeDor.DataTypes;
using MiteRia.Aca.DataTypes;
using MiteRia.ControlModuleWrapper;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.DataTypes.KsProperty;
using MiteRia.Logger;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Aca.KsProperty
{
    /// <summary>
    /// Implementation of AcaKsProperty.
    /// </summary>
    public class AcaKsProperty : IAcaKsProperty
    {
        /// <summary>
        /// Ks property wrapper. Holds all low level KsProperty related ioctl requests.
        /// </summary>
        private IKsPropertyWrapper m_ksPropertyWrapper;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_ksPropertyWrapper">KsProperty wrapper.</param>
        public AcaKsProperty(IKsPropertyWrapper _ksPropertyWrapper)
        {
            m_ksPropertyWrapper = _ksPropertyWrapper;
        }

        /// <summary>
        /// KsProperty call with AcaArm property.
        /// </summary>
        /// <param name="_endpointProxy">Endpoint.</param>
        /// <param name="_modeId">Mode Id.</param>
        /// <returns>Ks Property status.</returns>
        public AcaStatus AcaArm(IKsEndpointProxy _endpointProxy, Guid _modeId)
        {
            // The status stays success unless the driver reports an error or something throws.
            AcaStatus status = AcaStatus.AcaStatusSuccess;
            try
            {
                UInt32 result = 0;
                // The mode GUID is copied into native memory and sent as the 16-byte data buffer
                // of the request.
                var modeBuffer = new PtrToStructSafeHandle<Guid>(_modeId);
                // Property Id 0 selects arm. AcaDisarm builds the same request with Id 1, which is
                // the only difference between the two methods.
                var ksPinProperty = new KspPin
                {
                    Property = { Set = AcaGuids.FenmeDorPropertySetId, Id = 0u, Flags = 2u },
                    PinId = _endpointProxy.GetPinId(PinType.ACA),
                };
                var ksPinPropertyBuffer = new PtrToStructSafeHandle<KspPin>(ksPinProperty);

                // result receives the byte count written back by the call but is not consulted;
                // only ksError decides the outcome.
                var ksError = _endpointProxy.KsWavePropertyCall(
                        ksPinPropertyBuffer.DangerousGetHandle(),
                        (UInt32)Marshal.SizeOf(typeof(KspPin)),
                        modeBuffer.DangerousGetHandle(),
                        (UInt32)Marshal.SizeOf(typeof(Guid)),
                        ref result);
                // Only a positive ksError counts as failure; zero means the call succeeded.
                if (ksError > 0)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Failed arm aca with guid {_modeId}" + $", result: 0x{ksError:X}",
                        ServiceLogComponentsMask.AudioService);
                    status = AcaStatus.AcaStatusError;
                }
            }
            catch (Exception e)
            {
                // Any exception, for example from GetPinId or from marshaling, is logged with its
                // full text and reported as AcaStatusError instead of propagating.
                AudioServiceLogger.Instance.LogErrorMessage("Aca arm has thrown exception. Ex msg: " + e.ToString(),
                    ServiceLogComponentsMask.AudioService);
                status = AcaStatus.AcaStatusError;
            }

            return status;
        }

        /// <summary>
        /// KsProperty call with AcaDisarm property.
        /// </summary>
        /// <param name="_endpointProxy">Endpoint.</param>
        /// <param name="_modeId">Mode Id.</param>
        /// <returns>Ks Property status.</returns>
        public AcaStatus AcaDisarm(IKsEndpointProxy _endpointProxy, Guid _modeId)
        {
            // Mirrors AcaArm with property Id 1; the buffer layout and error rules are the same as
            // in that method.
            AcaStatus status = AcaStatus.AcaStatusSuccess;
            try
            {
                UInt32 result = 0;
                var modeBuffer = new PtrToStructSafeHandle<Guid>(_modeId);
                var ksPinProperty = new KspPin
                {
                    Property = { Set = AcaGuids.FenmeDorPropertySetId, Id = 1u, Flags = 2u },
                    PinId = _endpointProxy.GetPinId(PinType.ACA),
                };
                var ksPinPropertyBuffer = new PtrToStructSafeHandle<KspPin>(ksPinProperty);

                var ksError = _endpointProxy.KsWavePropertyCall(
                        ksPinPropertyBuffer.DangerousGetHandle(),
                        (UInt32)Marshal.SizeOf(typeof(KspPin)),
                        modeBuffer.DangerousGetHandle(),
                        (UInt32)Marshal.SizeOf(typeof(Guid)),
                        ref result);
                if (ksError > 0)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Failed disarm aca with guid {_modeId}" + $", result: 0x{ksError:X}",
                        ServiceLogComponentsMask.AudioService);
                    status = AcaStatus.AcaStatusError;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Aca disarm has thrown exception. Ex msg: " + e.ToString(),
                    ServiceLogComponentsMask.AudioService);
                status = AcaStatus.AcaStatusError;
            }

            return status;
        }

        /// <summary>
        /// Tries to gets supported modules of specific mode.
        /// </summary>
        /// <param name="_endpointProxy">Endpoint.</param>
        /// <param name="_mode">Mode to query.</param>
        /// <param name="_propertyData">PropertyData.</param>
        /// <returns>Success or failure.</returns>
        public AcaStatus GetAcaModeCapabilities(IKsEndpointProxy _endpointProxy, Guid _mode, out ManagedMemoryRegion _propertyData)
        {
            AcaStatus status = AcaStatus.AcaStatusSuccess;

            // The out region starts empty, so the caller always gets a defined value, even when
            // the size query fails, no modules are reported or an exception is caught.
            _propertyData = new ManagedMemoryRegion(new MemoryRegion());

            // Besides the pin data, the header carries the queried mode in its Mode field, so the
            // driver answers for that one mode.
            KspPinMode ksProperty = new KspPinMode();
            ksProperty.KspPin.Property.Set = KsCalrinoAudioProcessing.KSPROPSETID_IntelAudioProcessing;
            ksProperty.KspPin.Property.Id = 1u;
            ksProperty.KspPin.Property.Flags = 1u;
            ksProperty.KspPin.PinId = _endpointProxy.GetPinId(PinType.ACA);
            ksProperty.Mode = _mode;

            // This is built outside the try block, so an exception from GetPinId above or from
            // this copy reaches the caller instead of being logged.
            var ksPropertyBuffer = new PtrToStructSafeHandle<KspPinMode>(ksProperty);

            try
            {
                UInt32 propertySize = 0;

                //
                // Get Property size.
                //
                var ksError = _endpointProxy.KsWavePropertyGetSizeCall(
                                ksPropertyBuffer.DangerousGetHandle(),
                                (UInt32)Marshal.SizeOf(typeof(KspPinMode)),
                                out propertySize);

                // A positive error from the size query ends the call with AcaStatusError and the
                // empty region.
                if (ksError > 0)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                    string.Format("Failed to get ACA capabilities ks property size. Result: {0:X}, property size: {1}", ksError, propertySize),
                    ServiceLogComponentsMask.AudioService);
                    status = AcaStatus.AcaStatusError;
                }
                else if (propertySize == 0)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(string.Format("No modules supported on pin: {0}, with mode: {1}", _endpointProxy.GetPinId(PinType.ACA), _mode),
                        ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    UInt32 bytesReturned = 0;
                    // The managed buffer is sized exactly to the reported property size. Its Data
                    // pointer and Size are handed to the driver as the output buffer.
                    _propertyData = new ManagedMemoryRegion(new byte[propertySize]);

                    //
                    // Try to actually get the property.
                    //
                    ksError = _endpointProxy.KsWavePropertyCall(
                                ksPropertyBuffer.DangerousGetHandle(),
                                (UInt32)Marshal.SizeOf(typeof(KspPinMode)),
                                _propertyData.Memory.Data,
                                _propertyData.Memory.Size,
                                ref bytesReturned);
                    // A short read also fails. If the size query reported 72 bytes but only 40
                    // come back, the status is AcaStatusError, although _propertyData still holds
                    // the 72-byte buffer.
                    if (ksError > 0 || bytesReturned != _propertyData.Memory.Size)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(
                        string.Format("Failed to get ACA capabilities ks property. Result: {0:X}, property size: {1}", ksError, propertySize),
                        ServiceLogComponentsMask.AudioService);
                        status = AcaStatus.AcaStatusError;
                    }
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to get ACA capabilities. Ex: {e.ToString()}", ServiceLogComponentsMask.AudioService);
                status = AcaStatus.AcaStatusError;
            }

            return status;
        }
    }
}
