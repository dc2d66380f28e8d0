/*
 * Serves the detector API by combining the detection verification library client, the audio
 * streaming client, a per-application clients manager and the parameter handlers. Initialize must
 * succeed before the other calls. Each client (one per application id) keeps its own armed state,
 * which InstantiateDetector and DeinstantiateDetector change. The library's arm flag for a
 * detector follows whether any client still has it armed. Disarm stops streaming once
 * IsAnyArmed(Guid.Empty) reports false. One lock serializes client lookup and every change to the
 * armed state, while notification waits run outside it.
 */
using System;
using System.Collections.Generic;
using CalrinoAudioTypes;
using MiteRia.DetectionVerification;
using MiteRia.Detector.DetectorClient;
using MiteRia.Detector.Parameter;
using MiteRia.Detector.Streaming;
using MiteRia.Logger;
using static MiteRia.DetectionVerification.DvdTypes;

namespace MiteRia.Detector
{
    /// <summary>
    /// Runs the software detectors of the detection verification library: a detector is armed
    /// while any client has it instantiated, and audio streams while any detector is armed.
    /// </summary>
    public class DetectorController : IDetectorController
    {
        /// <summary>
        /// Guards client lookup and the check-then-arm sequences, so two applications instantiating
        /// the same detector cannot both see it unarmed and both arm it in the library.
        /// </summary>
        private readonly object m_lock = new object();
        private readonly IDvdClientWrapper m_dvdClient;
        private readonly IStreamingClient m_streamingClient;
        private readonly IDetectorsClientsManager m_clientsManager;
        private readonly ICoreParametersHandler m_coreParametersHandler;
        private readonly IDetectorParameterHandler m_parameterHandler;

        public DetectorController(IDvdClientWrapper _dvdClient, IStreamingClient _streamingClient, IDetectorsClientsManager _clientsManager,
            ICoreParametersHandler _coreParametersHandler, IDetectorParameterHandler _parameterHandler)
        {
            m_dvdClient = _dvdClient;
            m_streamingClient = _streamingClient;
            m_clientsManager = _clientsManager;
            m_coreParametersHandler = _coreParametersHandler;
            m_parameterHandler = _parameterHandler;
        }

        public bool Initialize()
        {
            // The input is the fixed software detector capture format, with no reference channels
            // alongside it.
            var streamInfo = new Calrino_DV_Stream_Info
            {
                InputStreamFormat = new WaveFormatExtensible { Format = DetectorConstants.SwDetectorWaveFormatEx },
                ReferenceChannelsCount = 0
            };

            // The && chain stops at the first failure, so later parts stay uninitialized;
            // DetectorFeature turns a false result into an exception. A stream error later calls
            // OnStreamError, which resets the library.
            return m_dvdClient.Initialize()
                && m_dvdClient.SetStreamFormat(streamInfo)
                && m_streamingClient.Initialize(OnStreamError);
        }

        public CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref List<Guid> _supportedDetectors)
        {
            return m_coreParametersHandler.GetSupportedDetectors(ref _supportedDetectors);
        }

        public void RegisterForDetectorNotifications(Guid _appId, Guid _detectorId)
        {
            lock (m_lock)
            {
                m_clientsManager.GetDetectorsClient(_appId).RegisterForDetectorNotifications(_detectorId);
            }
        }

        public void UnregisterForDetectorNotifications(Guid _appId, Guid _detectorId)
        {
            lock (m_lock)
            {
                m_clientsManager.GetDetectorsClient(_appId).UnregisterForDetectorNotifications(_detectorId);
            }
        }

        /// <summary>
        /// Only the client lookup is locked. The detector id and engine status are filled through
        /// the ref parameters by the client's wait.
        /// </summary>
        public CALRINO_DETECTORAPI_STATUS WaitForNotificationData(Guid _appId, ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus)
        {
            IDetectorsClient client;
            lock (m_lock)
            {
                client = m_clientsManager.GetDetectorsClient(_appId);
            }

            // The wait blocks outside the lock, so other calls, and the cancel, go on meanwhile.
            return client.WaitForNotificationData(ref _detectorId, ref _detectorEngineStatus);
        }

        /// <summary>
        /// Like the wait, the cancel runs outside m_lock, so a blocked wait never holds up the
        /// cancel that ends it.
        /// </summary>
        public CALRINO_DETECTORAPI_STATUS CancelWaitForNotificationData(Guid _appId)
        {
            IDetectorsClient client;
            lock (m_lock)
            {
                client = m_clientsManager.GetDetectorsClient(_appId);
            }

            return client.CancelWaitForNotificationData();
        }

        /// <summary>
        /// A firmware or undefined module type, or an unsupported detector, returns
        /// DETECTOR_NOT_SUPPORTED before the handler is reached. Parameter calls take no lock.
        /// </summary>
        public CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, ref byte[] _paramValue)
        {
            var status = CheckModule(_detectorId, _targetModuleType);
            if (status != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                return status;
            }

            return m_parameterHandler.GetParameter(_detectorId, _paramId, ref _paramValue, _targetModuleType);
        }

        public CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, byte[] _paramValue)
        {
            var status = CheckModule(_detectorId, _targetModuleType);
            if (status != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                return status;
            }

            return m_parameterHandler.SetParameter(_detectorId, _paramId, _paramValue, _targetModuleType);
        }

        public CALRINO_DETECTORAPI_STATUS InstantiateDetector(Guid _appId, Guid _detectorId)
        {
            lock (m_lock)
            {
                // Instantiation is checked only against the software module.
                var status = CheckModule(_detectorId, DetectorModuleType.DetectorModuleTypeSW);
                if (status != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                {
                    return status;
                }

                var client = m_clientsManager.GetDetectorsClient(_appId);
                // A repeated instantiation by the same application returns here, without touching
                // the library or the stream.
                if (client.IsArmed(_detectorId))
                {
                    return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_ALREADY_INSTANTIATED;
                }

                // The first client to instantiate a detector arms it in the library.
                if (!m_clientsManager.IsAnyArmed(_detectorId) && !m_dvdClient.SetArmed(new Calrino_DV_Arm_Configuration { EventId = _detectorId, Arm = 1 }))
                {
                    return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                }
                // The client's state is saved only once the library arm has succeeded or another
                // client already had it armed. This keeps IsAnyArmed in step with the library.
                client.SaveArmedState(_detectorId, true);

                // On failure, Disarm undoes this client's arm, and the library arm if no other
                // client holds it. Disarm's own status is dropped, and the caller always gets
                // GENERIC_FAILURE.
                if (!m_streamingClient.StartStreaming(_detectorId))
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to start streaming for detector " + _detectorId + ".", ServiceLogComponentsMask.Detector);
                    Disarm(client, _detectorId);
                    return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                }

                return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;
            }
        }

        public CALRINO_DETECTORAPI_STATUS DeinstantiateDetector(Guid _appId, Guid _detectorId)
        {
            lock (m_lock)
            {
                var client = m_clientsManager.GetDetectorsClient(_appId);
                // An application that never armed this detector cannot disarm it for the others.
                if (!client.IsArmed(_detectorId))
                {
                    return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_INSTANTIATED;
                }

                return Disarm(client, _detectorId);
            }
        }

        public void Cleanup()
        {
            lock (m_lock)
            {
                // Releasing the clients also ends their pending waits.
                m_clientsManager.ReleaseAll();
                // The stream is stopped here whatever is armed, unlike Disarm, which first checks
                // IsAnyArmed.
                m_streamingClient.StopStreaming(Guid.Empty);
            }
        }

        /// <summary>
        /// Caller holds the lock. The last client of a detector disarms it; the last armed detector
        /// stops the stream.
        /// </summary>
        private CALRINO_DETECTORAPI_STATUS Disarm(IDetectorsClient _client, Guid _detectorId)
        {
            var status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;
            // The client's state is cleared first, so the IsAnyArmed checks below no longer count
            // it. For example, if two applications armed detector X, the first disarm finds X
            // still armed and leaves the library alone. The second finds none and sends Arm = 0.
            _client.SaveArmedState(_detectorId, false);

            if (!m_clientsManager.IsAnyArmed(_detectorId) && !m_dvdClient.SetArmed(new Calrino_DV_Arm_Configuration { EventId = _detectorId, Arm = 0 }))
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
            }

            // A failure in either step gives GENERIC_FAILURE, but the client's armed state stays
            // cleared.
            if (!m_clientsManager.IsAnyArmed(Guid.Empty) && !m_streamingClient.StopStreaming(_detectorId))
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
            }

            return status;
        }

        /// <summary>
        /// The library answers for its own module and for the software detectors it supports;
        /// firmware detectors are not served by this controller.
        /// </summary>
        private CALRINO_DETECTORAPI_STATUS CheckModule(Guid _detectorId, DetectorModuleType _moduleType)
        {
            var supportedDetectors = new List<Guid>();
            // && binds tighter than ||, so the supported list is fetched only for ids other than
            // DvdConstants.DvdId. For example, FW with any id is rejected. SW with DvdId passes
            // without a query. SW with another id passes only if GetSupportedDetectors succeeds
            // and lists it.
            if (_moduleType == DetectorModuleType.DetectorModuleTypeFW
                || !Enum.IsDefined(typeof(DetectorModuleType), _moduleType)
                || _detectorId != DvdConstants.DvdId
                && (GetSupportedDetectors(ref supportedDetectors) != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS
                    || !supportedDetectors.Contains(_detectorId)))
            {
                AudioServiceLogger.Instance.LogErrorMessage("Detector " + _detectorId + " of module type " + _moduleType + " is not supported.", ServiceLogComponentsMask.Detector);
                return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_DETECTOR_NOT_SUPPORTED;
            }

            return CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;
        }

        private void OnStreamError()
        {
            AudioServiceLogger.Instance.LogErrorMessage("Detector audio stream failed.", ServiceLogComponentsMask.Detector);
            // This runs from the streaming client without m_lock. It resets the library only and
            // leaves every client's armed state as it was.
            m_dvdClient.Reset();
        }
    }
}
