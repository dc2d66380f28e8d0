/*
 * Serves the ACA proxy API by routing each call to injected collaborators and converting their
 * AcaStatus results to uint codes. Capabilities are computed once: ACADetectorGetCaps combines the
 * sounds reported by the detector DLL with the module ids read from the driver, keeps only sounds
 * whose module the driver supports and stores the result in the capability buffer.
 * ACAStartSoundDetect accepts only sounds found in that buffer and hands a factory-made request to
 * the request manager. The request manager also handles queries, clears, stops and per-app
 * notification handles. Every public call is logged with the calling member's name as prefix.
 */
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaDetectorDll;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.Capability;
using MiteRia.Aca.EndpointManagement;
using MiteRia.ControlModuleWrapper.Core;
using MiteRia.Logger;
using MiteRia.Proxy.AcaProxy;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;

namespace MiteRia.Aca.Proxy
{
    /// <summary>
    /// Holds no state of its own besides the injected collaborators; the cached capabilities live
    /// in m_capabilityBuffer.
    /// </summary>
    public class AcaProxyProductionImplementation : IAcaProxy
    {
        /// <summary>
        /// Major.
        /// </summary>
        private const UInt32 m_majorApiVersion = 1;

        /// <summary>
        /// Minor.
        /// </summary>
        private const UInt32 m_minorApiVersion = 1;

        /// <summary>
        /// Log mask used by most messages here. A few messages, such as the unsupported-sound
        /// error, use the AudioService mask instead.
        /// </summary>
        private const ServiceLogComponentsMask m_component = ServiceLogComponentsMask.AcaProxy;

        /// <summary>
        /// Aca request object factory.
        /// </summary>
        private IAcaRequestFactory m_requestFactory;

        /// <summary>
        /// Aca request manager.
        /// </summary>
        private IAcaRequestManager m_requestManager;

        /// <summary>
        /// API for Windows Core Aca detection DLL.
        /// </summary>
        private IAcaDetectorDllApi m_detectorDllApi;

        /// <summary>
        /// AcaCapabilityBuffer
        /// </summary>
        private IAcaCapabilityBuffer m_capabilityBuffer;

        /// <summary>
        /// Implementation of IAcaCapabilityReader.
        /// </summary>
        private IAcaCapabilityReader m_capabilityReader;

        /// <summary>
        /// Endpoint selector.
        /// </summary>
        private IAcaEndpointSelector m_endpointSelector;

        /// <summary>
        /// All six collaborators are stored as given, and nothing is called on them until a public
        /// method runs.
        /// </summary>
        public AcaProxyProductionImplementation(IAcaRequestFactory _requestFactory, IAcaRequestManager _requestManager,
            IAcaDetectorDllApi _detectorDllApi, IAcaCapabilityBuffer _capabilityBuffer, IAcaCapabilityReader _capabilityReader,
            IAcaEndpointSelector _endpointSelector)
        {
            m_requestFactory = _requestFactory;
            m_requestManager = _requestManager;
            m_detectorDllApi = _detectorDllApi;
            m_capabilityBuffer = _capabilityBuffer;
            m_capabilityReader = _capabilityReader;
            m_endpointSelector = _endpointSelector;
        }

        /// <summary>
        /// ACADetectorGetCaps implementation.
        /// </summary>
        /// <param name="_acaIpSoundList">List of supported modules and sounds.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACADetectorGetCaps(ref AcaSoundList _acaIpSoundList)
        {
            AcaStatus status = AcaStatus.AcaStatusSuccess;

            AudioServiceLogger.Instance.LogInfoMessage(Prefix() + ".", m_component);

            // Once the buffer reports populated caps, later calls return the cached list without
            // touching the endpoint, the DLL or the driver.
            if (m_capabilityBuffer.AreCapsPopulated)
            {
                _acaIpSoundList = m_capabilityBuffer.SupportedSoundList;
            }
            else
            {
                // Starts from an empty list, which is what the caller receives on any failure
                // below.
                _acaIpSoundList = new AcaSoundList();
                var endpointProxy = m_endpointSelector.GetAcaEndpoint();

                if (endpointProxy != null)
                {
                    // This must be a new dictionary on each pass, because the capability reader
                    // adds each known mode with Dictionary.Add.
                    var modeModulesDictionary = new System.Collections.Generic.Dictionary<Guid, System.Collections.Generic.List<Guid>>();

                    // Get windows core caps.
                    AcaStatus dllStatus, driverStatus;
                    // Both sources are queried even if the DLL query fails, and their statuses are
                    // judged together afterwards.
                    dllStatus = m_detectorDllApi.ACADetectorGetCaps(out AcaSoundList dllSounds);

                    // Get driver caps.
                    driverStatus = m_capabilityReader.AcaDetectorGetCaps(endpointProxy, ref modeModulesDictionary);

                    if (dllStatus == AcaStatus.AcaStatusSuccess && driverStatus == AcaStatus.AcaStatusSuccess)
                    {
                        // For every sound check if driver supports it.
                        foreach (var sound in dllSounds.SoundsList)
                        {
                            // SelectMany flattens the module ids of every mode, so a sound is
                            // accepted if its module is supported under any mode, not under a
                            // particular one.
                            if (modeModulesDictionary.Values.SelectMany(list => list).Contains(sound.ModuleId))
                            {
                                AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} Adding: {sound} to reported capabilities.", m_component);
                                _acaIpSoundList += sound;
                            }
                            else
                            {
                                AudioServiceLogger.Instance.LogErrorMessage($"{Prefix()} module: {sound.ModuleId} is not supported by driver.", m_component);
                            }
                        }

                        // Only a fully successful pass is cached. After any failure, the next call
                        // queries the DLL and the driver again.
                        m_capabilityBuffer.AddSupportedSoundList(_acaIpSoundList);
                        status = AcaStatus.AcaStatusSuccess;
                    }
                    else
                    {
                        // Picks the first nonzero status in DLL-then-driver order, taking success
                        // as zero as the return docs state. For example, DLL success plus driver
                        // AcaStatusError gives AcaStatusError.
                        status = new[] { dllStatus, driverStatus }.First(s => (UInt32)s != 0);
                    }
                    
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(Prefix() + " failed to get aca endpoint.", m_component);
                    // Without an endpoint, neither source is queried and nothing is cached.
                    status = AcaStatus.EndpointNotAvailable;
                }
            }

            // Logged on every path, including the cached one, and then returned as the uint value
            // of the AcaStatus.
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} operation ended with status: {status}.", m_component);
            return (UInt32)status;
        }

        /// <summary>
        /// ACAContextQuery implementation.
        /// </summary>
        /// <param name="_appId">AppId.</param>
        /// <param name="_acaDetection">Deteciton parameters.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACAContextQuery(Guid _appId, out AcaDetection _acaDetection)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} AppId: {_appId}.", m_component);
            _acaDetection = new AcaDetection();

            IAcaDetectionDetails detectionDetails;
            // On failure, _acaDetection stays a default AcaDetection and the manager's status is
            // returned unchanged.
            var status = m_requestManager.QueryRequestData(_appId, out detectionDetails);
            if (status == AcaStatus.AcaStatusSuccess)
            {
                _acaDetection = detectionDetails.AcaDetectionData;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} operation ended with status: {status}.", m_component);
            return (UInt32)status;
        }

        /// <summary>
        /// ACAContextClear implementation.
        /// </summary>
        /// <param name="_appId">AppId.</param>
        /// <param name="_acaDetection">Deteciton parameters.</param>
        public void ACAContextClear(Guid _appId, AcaDetection _acaDetection)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} AppId: {_appId}.", m_component);
            // The caller's detection is wrapped in an AcaDetectionDetails with two zero arguments
            // before the manager clears the app's data. No status reaches the caller.
            m_requestManager.ClearRequestData(_appId, new AcaDetectionDetails(_acaDetection, 0, 0));
        }

        /// <summary>
        /// ACAStartSoundDetect implementation.
        /// </summary>
        /// <param name="_appId">AppId.</param>
        /// <param name="_moduleId">Module id.</param>
        /// <param name="_soundId">Sound id.</param>
        /// <param name="_policy">Callback policy.</param>
        /// <param name="_requestId">Request id.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACAStartSoundDetect(Guid _appId, Guid _moduleId, Guid _soundId, AcaPolicy _policy, ref uint _requestId)
        {
            // Starts as error, so a sound missing from the capability buffer yields AcaStatusError
            // without creating a request.
            AcaStatus status = AcaStatus.AcaStatusError;

            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()}:\n" +
                $"\tAppId:{_appId}\n" +
                $"\tmoduleId: {_moduleId}\n" +
                $"\tsoundId: {_soundId}\n" +
                $"\tpolicy: {_policy}\n", m_component);
            
            // In this class the buffer is filled only by ACADetectorGetCaps, so a successful caps
            // query must come first for any sound to be accepted.
            if (m_capabilityBuffer.TryGetSupportedSound(_moduleId, _soundId, out AcaSoundDesc sound))
            {
                IAcaLogicalRequest request = m_requestFactory.CreateAcaRequest(_appId, sound);
                // The manager's status becomes the method's result, so a rejected request returns
                // the manager's failure code.
                status = m_requestManager.AddRequest(request);

                if (status == AcaStatus.AcaStatusSuccess)
                {
                    // _requestId is written only on success; otherwise it keeps the value the
                    // caller passed in.
                    _requestId = request.RequestId;
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogErrorMessage("Sound not supported.", ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} operation ended with status: {status}", m_component);
            return (UInt32)status;
        }

        /// <summary>
        /// ACAStopSoundDetect implementation.
        /// </summary>
        /// <param name="_appId">AppId.</param>
        /// <param name="_requestId">Request id.</param>
        public void ACAStopSoundDetect(Guid _appId, uint _requestId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()}:\n" +
                $"\tAppId: {_appId}\n" +
                $"\tRequestId: {_requestId}", m_component);

            // The removal status is only logged, since the method returns nothing.
            AcaStatus status = m_requestManager.RemoveRequest(_appId, _requestId);

            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} operation ended with status: {status}.", m_component);
        }

        /// <summary>
        /// ACARegisterNotificationHandle implementation.
        /// </summary>
        /// <param name="_callerPid">Caller process id.</param>
        /// <param name="_appId">App id.</param>
        /// <param name="_eventHandle">Event handle.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACARegisterNotificationHandle(uint _callerPid, Guid _appId, IntPtr _eventHandle)
        {           
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()}:\n" +
                $"\tAppPid: {_callerPid}\n" +
                $"\tAppId: {_appId}\n" +
                $"\tEventHandle: {_eventHandle}", m_component);

            // The caller's handle is duplicated using the caller's pid. A zero result aborts
            // before any pid or handle is recorded for the app.
            var eventHandle = Win32NativeMethods.DuplicateHandle(_callerPid, _eventHandle);
            if(eventHandle == IntPtr.Zero)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} failed to duplicate event handle.", ServiceLogComponentsMask.AcaProxy);
                // This early exit returns 0x10 directly instead of an AcaStatus value.
                return 0x10;
            }

            // The wait handle wraps the duplicated handle with ownsHandle true, so disposing the
            // wrapper closes it.
            var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset)
            {
                SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(eventHandle, true),
            };

            // The pid is recorded first, then the wait handle. The returned code is the one from
            // SetEventHandle.
            m_requestManager.SetPid(_appId, _callerPid);

            return (uint)m_requestManager.SetEventHandle(_appId, waitHandle);
        }

        /// <summary>
        /// ACAUnregisterNotificationHandle implementation.
        /// </summary>
        /// <param name="_appId">App id.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACAUnregisterNotificationHandle(Guid _appId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} AppId:{_appId}.", m_component);
            // Returns the manager's status for removing the app's handle, cast directly to uint.
            return (uint)m_requestManager.RemoveEventHandle(_appId);
        }

        /// <summary>
        /// ACASetIpParam stub.
        /// </summary>
        /// <param name="_appId">AppId.</param>
        /// <param name="_moduleId">Module id.</param>
        /// <param name="_paramId">Parameter id.</param>
        /// <param name="_paramValue">Parameter value.</param>
        /// <param name="_paramSize">Parameter size.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACASetIpParam(Guid _appId, Guid _moduleId, uint _paramId, byte[] _paramValue, uint _paramSize)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()}:\n" +
                $"\tAppId:{_appId}\n" +
                $"\tmoduleId: {_moduleId}\n" +
                $"\tparamId: {_paramId}\n" +
                $"\tparamSize: {_paramSize}\n", m_component);
            // Only logs the call. _paramValue is neither logged nor read, and AcaStatusError is
            // returned for any input.
            return (UInt32)AcaStatus.AcaStatusError;
        }

        /// <summary>
        /// ACAGetIpParam stub.
        /// </summary>
        /// <param name="_appId">AppId.</param>
        /// <param name="_moduleId">Module id.</param>
        /// <param name="_paramId">Parameter id.</param>
        /// <param name="_paramValue">Parameter value.</param>
        /// <param name="_paramSize">Parameter size.</param>
        /// <returns>Status code. 0 success.</returns>
        public uint ACAGetIpParam(Guid _appId, Guid _moduleId, uint _paramId, ref byte[] _paramValue, ref uint _paramSize)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()}:\n" +
                $"\tAppId:{_appId}\n" +
                $"\tmoduleId: {_moduleId}\n" +
                $"\tparamId: {_paramId}\n" +
                $"\tparamSize: {_paramSize}\n", m_component);
            // Likewise returns AcaStatusError and leaves both ref parameters as the caller passed
            // them.
            return (UInt32)AcaStatus.AcaStatusError;
        }

        /// <summary>
        /// GetAcaApiVersion.
        /// </summary>
        /// <param name="_major">Major.</param>
        /// <param name="_minor">Minor.</param>
        public void GetAcaApiVersion(out UInt32 _major, out UInt32 _minor)
        {
            // Both constants are 1, so callers see API version 1.1.
            _major = m_majorApiVersion;
            _minor = m_minorApiVersion;

            AudioServiceLogger.Instance.LogInfoMessage($"{Prefix()} {_major}.{_minor}", m_component);
        }

        /// <summary>
        /// Prefix (caller nam).
        /// </summary>
        private string Prefix([CallerMemberName] string _callerName = "")
        {
            // CallerMemberName makes the compiler pass the calling member's name, so Prefix()
            // inside ACAContextQuery returns "ACAContextQuery".
            return _callerName;
        }
    }
}
