/*
 * Adapts the ACA feature's client API onto FeatureControllerTemplate. Initialize checks over RPC
 * whether the detector reports the ACA module GUID. The capability and name queries pass straight
 * through to the config library wrapper. Start copies the requested scene and event lists into a
 * config and registers it for the client ID. Stop looks up that stored config and unregisters it.
 * The notification wait, its cancel, and disconnect delegate to the template's GetReport,
 * CancelGetReport and DisconnectClient. Each operation reports its outcome as a
 * CALRINO_ACAAPI_STATUS. Start and the two capability queries catch only
 * InvalidOperationException; stop, the notification calls and disconnect catch any exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.Aca2.Aca2Config;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
using MiteRia.Aca2.Aca2Result;
using MiteRia.Detector.RPC;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Feature.ClientLayer.Control;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Feature.ModuleLayer;
using MiteRia.Logger;

namespace MiteRia.Aca2.Aca2Controlling
{
    /// <summary>
    /// ACA controller.
    /// </summary>
    public class Aca2Controller : FeatureControllerTemplate<ulong, AcaDetectionReport, AcaConfigStruct>, IAca2Controller
    {
        /// <summary>
        /// Detector RPC proxy.
        /// </summary>
        private readonly IRpcDetectorProxy m_rpcDetectorProxy;

        /// <summary>
        /// ACA configurator.
        /// </summary>
        private IAca2Configurator m_aca2Configurator;

        /// <summary>
        /// ACA config dynamic library wrapper.
        /// </summary>
        private readonly IAca2ConfigDllWrapper m_aca2ConfigDllWrapper;

        /// <summary>
        /// ACA controller constructor.
        /// </summary>
        /// <param name="_rpcDetectorProxy">Detector RPC proxy.</param>
        /// <param name="_clientManager">Client manager.</param>
        /// <param name="_configController">Configuration controller.</param>
        /// <param name="_moduleController">Module controller.</param>
        /// <param name="_aca2Configurator">ACA configurator.</param>
        /// <param name="_aca2ConfigDllWrapper">ACA config dynamic library wrapper.</param>
        public Aca2Controller(IRpcDetectorProxy _rpcDetectorProxy,
            IClientManager<ulong, AcaConfigStruct, AcaDetectionReport> _clientManager,
            IConfigController<AcaConfigStruct> _configController,
            IModuleController<AcaConfigStruct> _moduleController,
            IAca2Configurator _aca2Configurator,
            IAca2ConfigDllWrapper _aca2ConfigDllWrapper)
            : base(_clientManager, _moduleController, _configController, ServiceLogComponentsMask.Aca)
        {
            m_rpcDetectorProxy = _rpcDetectorProxy;
            m_aca2Configurator = _aca2Configurator;
            m_aca2ConfigDllWrapper = _aca2ConfigDllWrapper;
        }

        /// <see cref="IAca2Controller.Initialize"/>
        public bool Initialize()
        {
            // Stays false on every path except the one where the returned detector list contains
            // the ACA module GUID.
            bool supportFound = false;
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"Looking for support for Aca2 detector: {Aca2Constants.AcaModuleGuid}");

            // Starts empty; the proxy fills both the array and the count through ref. Only the
            // array is used afterwards to decide support.
            Guid[] detectorsList = new Guid[] { };
            uint numberOfDetectors = 0;

            /* Query detectors list */
            Detector.CALRINO_DETECTORAPI_STATUS detStatus = m_rpcDetectorProxy.GetSupportedDetectors(ref numberOfDetectors, ref detectorsList);
            // An RPC failure returns false, just as an unsupported detector does. Only the log
            // level and message tell the two cases apart.
            if (Detector.CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_DETECTION_SUCCESS != detStatus)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Could not get supported detectors list, status: {detStatus}");
                return supportFound;
            }
            // Membership is a GUID value comparison. For example, a returned list of {X,
            // AcaModuleGuid} gives true; {X} falls through to the warning.
            if (detectorsList.Contains(Aca2Constants.AcaModuleGuid))
            {
                supportFound = true;
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Found Aca2 support.");
                return supportFound;
            }
            AudioServiceLogger.Instance.LogWarningMessage("Aca2 is not supported.");
            return supportFound;
        }

        /// <see cref="IAca2Controller.GetAca2Capabilities"/>
        public CALRINO_ACAAPI_STATUS GetAca2Capabilities(ref List<Guid> _acaSceneList,
            ref List<Guid> _acaEventList)
        {
            // Starts as success and changes only when the wrapper throws
            // InvalidOperationException. Exceptions of any other type propagate to the caller.
            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
            try
            {
                m_aca2ConfigDllWrapper.GetCapabilities(ref _acaSceneList,
                ref _acaEventList);
            }
            catch (InvalidOperationException ioEx)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Could not get capabilities: {ioEx}");
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
            }
            return result;
        }

        /// <see cref="IAca2Controller.GetAca2DetectorToNameMap"/>
        public CALRINO_ACAAPI_STATUS GetAca2DetectorToNameMap(
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableNamesOfScenesList,
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableNamesOfEventsList)
        {
            // Same pattern as GetAca2Capabilities. The wrapper fills both name lists through ref,
            // and only InvalidOperationException is turned into generic failure.
            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
            try
            {
                m_aca2ConfigDllWrapper.GetDetectorToNameMap(
                    ref _acaReadableNamesOfScenesList,
                    ref _acaReadableNamesOfEventsList);
            }
            catch (InvalidOperationException ioEx)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Could not get detector name to map: {ioEx}");
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
            }
            return result;
        }

        /// <see cref="IAca2Controller.StartAca2SoundDetect"/>
        public CALRINO_ACAAPI_STATUS StartAca2SoundDetect(ulong _clientId,
            List<Guid> _acaSceneList, List<Guid> _acaEventList)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Entry.");
            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;

            // Copies the caller's lists so the registered config does not share them, and turns
            // null into an empty list. For example, scenes null and events {E1} yields a config of
            // {[], [E1]}.
            AcaConfigStruct configStruct = new AcaConfigStruct
            {
                AcaSceneList = (_acaSceneList != null) ? new List<Guid>(_acaSceneList) : new List<Guid>(),
                AcaEventList = (_acaEventList != null) ? new List<Guid>(_acaEventList) : new List<Guid>()
            };

            try
            {
                /* Register thread for ACA notifications. */
                if (false == RegisterConfig(_clientId, configStruct))
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to register notifications.");
                    result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
                }

            }
            catch (InvalidOperationException ioEx)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Exception: {ioEx}");
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
            }

            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Exit, status: {result}.");
            return result;
        }

        /// <see cref="IAca2Controller.StopAca2SoundDetect"/>
        public CALRINO_ACAAPI_STATUS StopAca2SoundDetect(ulong _clientId)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Entry.");

            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;

            try
            {
                // An unregistered client returns generic failure right away, without reaching the
                // exit log below.
                if (m_clientManager.IsRegistered(_clientId))
                {

                    // Unregistering uses the config stored at registration rather than rebuilding
                    // it from arguments.
                    AcaConfigStruct detConfig = m_clientManager.GetDetectionConfig(_clientId);

                    /* Unregister thread for detection notifications. */
                    UnregisterConfig(_clientId, detConfig);
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        $"[{_clientId}]: Client not registered.");
                    return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
                }

            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Exception inner msg: {e}");
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
            }
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Exit, status: {result}.");
            return result;
        }

        /// <see cref="IAca2Controller.GetAca2NotificationAsync"/>
        public CALRINO_ACAAPI_STATUS GetAca2NotificationAsync(ulong _clientId, out AcaDetectorReportsHeader _report,
            out AcaDetectorResult[] _resultList)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Entry.");
            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
            // Both out parameters must be assigned on every path. They start as an empty header
            // and an empty array, so the failure paths still return defined values.
            _report = new AcaDetectorReportsHeader();
            _resultList = new AcaDetectorResult[] { };
            try
            {
                /* Blocked query */
                AcaDetectionReport report = new AcaDetectionReport();
                // When GetReport returns false, the status is OPERATION_CANCELLED rather than
                // generic failure. This is how a caller can tell this outcome apart from an
                // exception.
                if (GetReport(_clientId, ref report))
                {
                    // The header is taken directly from the report, and the result array comes
                    // from DeepCopyResults.
                    _report = report.AcaDetectorReportsHeader;
                    _resultList = report.DeepCopyResults();
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to get ACA notification.", m_mask);
                    result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_OPERATION_CANCELLED;
                }
            }
            catch (Exception e)
            {
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception thrown during ACA notification query, inner msg: {e}", m_mask);
            }

            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Exit, status: {result}.", m_mask);

            return result;
        }

        /// <see cref="IAca2Controller.CancelAca2NotificationAsync"/>
        public CALRINO_ACAAPI_STATUS CancelAca2NotificationAsync(ulong _clientId)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Entry.");
            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
            try
            {
                /* Unblocks the query */
                if (false == CancelGetReport(_clientId))
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to cancel ACA notification query.", m_mask);
                    result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
                }

            }
            catch (Exception e)
            {
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception thrown while cancelling ACA notification query, inner msg: {e}", m_mask);
            }
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Exit, status: {result}.", m_mask);
            return result;
        }

        /// <see cref="IAca2Controller.DisconnectAca2Client(ulong)"/>
        public CALRINO_ACAAPI_STATUS DisconnectAca2Client(ulong _clientId)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Entry.");
            CALRINO_ACAAPI_STATUS result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
            try
            {
                // Unlike StopAca2SoundDetect, this does not check registration first. Whatever
                // DisconnectClient does with an unknown ID decides the result, and any exception
                // becomes generic failure.
                DisconnectClient(_clientId);
            }
            catch (Exception e)
            {
                result = CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception thrown while disconnecting client, inner msg: {e}", m_mask);
            }
            AudioServiceLogger.Instance.LogVerboseMessage(
                $"[{_clientId}]: Exit, status: {result}.", m_mask);
            return result;
        }
    }
}
