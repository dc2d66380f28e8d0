/*
 * Drives one noise level detector module through kernel-streaming property calls and fans its
 * reports out to registered clients. The constructor picks the single mode and module from the
 * capability map. Register and unregister calls update the client manager and the configurator's
 * shared threshold list, then call ReconfigureSensor once. ReconfigureSensor stops the event
 * thread, disarms, configures, arms, registers a fresh event and restarts the thread with
 * HandleEvent. HandleEvent runs under the client manager's mutex and keeps the last notified
 * level, so it can work out which thresholds were crossed between two reports.
 */
using MiteRia.DataTypes;
using MiteRia.DataTypes.KsProperty;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.ClientManager;
using MiteRia.NoiseLevelDetector.EventHandler;
using MiteRia.NoiseLevelDetector.KsProperty;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MiteRia.NoiseLevelDetector.NLDSensorManagement
{
    public interface INLDSensorManager : IDisposable
    {
        CALRINO_NLDAPI_STATUS RegisterThresholds(List<NoiseLevelDetectorThreshold> _thresholdsToRegister, UInt64 _clientKey, out List<NLDConfigureStatus> _resultsList);

        CALRINO_NLDAPI_STATUS UnregisterThresholds(List<NoiseLevelDetectorThreshold> _thresholdsToUnregister, UInt64 _clientKey, out List<NLDConfigureStatus> _resultsList);

        CALRINO_NLDAPI_STATUS ArmNLD();

        CALRINO_NLDAPI_STATUS DisarmNLD();

        CALRINO_NLDAPI_STATUS ConfigureNLD();

        CALRINO_NLDAPI_STATUS GetReport(out NLDClientReport _payload, out NLDNotificationMask _notificationMask);

        CALRINO_NLDAPI_STATUS RegisterCallback(AutoResetEvent _event);

        CALRINO_NLDAPI_STATUS ReconfigureSensor();

        bool IsNLDModuleFound();
    }

    public class NLDSensorManager : INLDSensorManager, IDisposable
    {
        private INLDClientManager m_clientManager;
        private INLDKsProperty m_ksProperty;
        private INLDConfigurator m_NLDConfigurator;
        private INLDEventHandler m_NLDEventHandler;

        /// <summary>
        /// Endpoint passed to every property call; it is set once in the constructor.
        /// </summary>
        private EndpointProxy m_currentEnpointProxy;
        /// <summary>
        /// Guid.Empty marks that no usable mode or module was found; the sensor operations then
        /// return GENERIC_FAILURE.
        /// </summary>
        private Guid m_NLDModule = Guid.Empty;
        private Guid m_NLDMode = Guid.Empty;
        /// <summary>
        /// Matches the ten threshold slots in the configuration array that the configurator builds.
        /// </summary>
        private const uint MAX_THRESHOLDS = 10;

        /// <summary>
        /// Level from the previous notification; it starts at 0 and is the lower end of the range
        /// searched for crossed thresholds.
        /// </summary>
        private UInt16 m_lastNotifiedValue_mBA;

        public NLDSensorManager(INLDKsProperty _ksProperty,
                                INLDConfigurator _NLDConfigurator,
                                INLDClientManager _clientManager,
                                INLDEventHandler _eventHandler,
                                EndpointProxy _currentEnpointProxy,
                                Dictionary<Guid, List<Guid>> _NLDCaps)
        {
            m_ksProperty = _ksProperty;
            m_currentEnpointProxy = _currentEnpointProxy;
            m_NLDConfigurator = _NLDConfigurator;
            m_clientManager = _clientManager;
            m_NLDEventHandler = _eventHandler;

            // The capability map must hold exactly one mode with exactly one module. Otherwise the
            // constructor logs and returns early, leaving both Guids empty, so IsNLDModuleFound
            // returns false.
            if (_NLDCaps.Keys.Count != 1)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Unexpected number of modes supporting NLD: {_NLDCaps.Keys.Count}.", ServiceLogComponentsMask.NLD);
                return;
            }

            var NLDModules = _NLDCaps[_NLDCaps.Keys.First()];
            if (NLDModules.Count != 1)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Unexpected number of NLD modules: {NLDModules.Count}.", ServiceLogComponentsMask.NLD);
                return;
            }
            m_NLDModule = NLDModules[0];
            m_NLDMode = _NLDCaps.Keys.First();
        }

        /// <summary>
        /// Called on the event thread each time the detector signals. Any exception is logged and
        /// swallowed, so the handler returns normally instead of propagating the failure.
        /// </summary>
        private void HandleEvent()
        {
            try
            {
                lock (m_clientManager.GetClientOpMutex())
                {
                    NLDClientReport clientReport;
                    NLDNotificationMask reportType;
                    var reportStatus = GetReport(out clientReport, out reportType);
                    if (reportStatus != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                    {
                        return;
                    }
                    AudioServiceLogger.Instance.LogInfoMessage($"{reportType} reason NLD report.", ServiceLogComponentsMask.NLD);
                    // Periodic and initial reports go to every periodic client and skip the
                    // threshold logic. The last notified level is updated only when a client has
                    // an event to set.
                    if (reportType.HasFlag(NLDNotificationMask.NOTIFY_WITH_INTERVAL_MASK) ||
                        reportType.HasFlag(NLDNotificationMask.NOTIFY_INITIAL))
                    {
                        foreach (var clientWithInterval in m_clientManager.GetClientsRegisteredToPeriodicReports())
                        {
                            clientWithInterval.ReportToSend = clientReport;
                            if (clientWithInterval.Event != null)
                            {
                                clientWithInterval.Event.Set();
                                m_lastNotifiedValue_mBA = clientReport.currentNoiseLevel_mBA;
                            }
                        }
                        return;
                    }
                    var newValue_mBA = clientReport.currentNoiseLevel_mBA;
                    // Equal levels count as falling; the threshold range between two equal values
                    // is empty anyway.
                    bool isValueRising = newValue_mBA > m_lastNotifiedValue_mBA;

                    var affectedThresholds = m_NLDConfigurator.GetThresholdsBetween(m_lastNotifiedValue_mBA, newValue_mBA);
                    AudioServiceLogger.Instance.LogInfoMessage($"Got event {clientReport.detectedNoiseThreshold}:{clientReport.currentNoiseLevel_mBA}.", ServiceLogComponentsMask.NLD);

                    // Groups the crossed thresholds by client, so each client gets a single report
                    // and a single Set even when several of its thresholds were crossed.
                    var affectedClientsMap = new Dictionary<NLDClient, List<NoiseLevelDetectorThreshold>>();

                    foreach (var threshold in affectedThresholds)
                    {
                        var clients = m_clientManager.GetClientsWithThreshold(threshold);
                        AudioServiceLogger.Instance.LogInfoMessage($"Clients to notify {clients.Count}.", ServiceLogComponentsMask.NLD);

                        foreach(var client in clients)
                        {
                            if (!affectedClientsMap.ContainsKey(client))
                            {
                                affectedClientsMap.Add(client, new List<NoiseLevelDetectorThreshold>());
                            }
                            affectedClientsMap[client].Add(threshold);
                        }
                    }

                    foreach (var affectedClientsInfo in affectedClientsMap)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage($"Clients with thresholds {affectedClientsInfo.Key}: {affectedClientsInfo.Value.Count}.", ServiceLogComponentsMask.NLD);
                        if (affectedClientsInfo.Key.Event == null || affectedClientsInfo.Key.Event.SafeWaitHandle.IsClosed)
                        {
                            AudioServiceLogger.Instance.LogInfoMessage($"Client {affectedClientsInfo.Key.ClientKey} has no events.", ServiceLogComponentsMask.NLD);
                            continue;
                    }
                        // Figuring out which threshold is sensible to send in that case, increasing or decreasing, we want to choose the one that was crossed - that means higher for rising and lower for shrinking
                        ushort bestThresholdValue = 0;
                        foreach (var clientThreshold in affectedClientsInfo.Value)
                        {
                            AudioServiceLogger.Instance.LogInfoMessage($"Client threshold {clientThreshold}.", ServiceLogComponentsMask.NLD);
                            if (!affectedClientsInfo.Key.ReportToSend.HasValue)
                            {
                                bestThresholdValue = clientThreshold.threshold_mBA;
                                AudioServiceLogger.Instance.LogInfoMessage($"New bestThresholdValue: {bestThresholdValue}.", ServiceLogComponentsMask.NLD);
                                affectedClientsInfo.Key.ReportToSend = new NLDClientReport() { detectedNoiseThreshold = clientThreshold, currentNoiseLevel_mBA = newValue_mBA };
                            }
                            else if ((isValueRising && bestThresholdValue < clientThreshold.threshold_mBA) ||
                                     (!isValueRising && bestThresholdValue > clientThreshold.threshold_mBA))
                            {
                                bestThresholdValue = clientThreshold.threshold_mBA;
                                AudioServiceLogger.Instance.LogInfoMessage($"New bestThresholdValue: {bestThresholdValue} (rising: {isValueRising})", ServiceLogComponentsMask.NLD);
                                affectedClientsInfo.Key.ReportToSend = new NLDClientReport() { detectedNoiseThreshold = clientThreshold, currentNoiseLevel_mBA = newValue_mBA };
                            }
                        }
                        AudioServiceLogger.Instance.LogInfoMessage($"BestThresholdValue {bestThresholdValue}. " +
                            $"Raport for client {affectedClientsInfo.Key.ClientKey}:" +
                            $"{affectedClientsInfo.Key.ReportToSend.Value.detectedNoiseThreshold}:{affectedClientsInfo.Key.ReportToSend.Value.currentNoiseLevel_mBA}. Setting event.", ServiceLogComponentsMask.NLD);
                        affectedClientsInfo.Key.Event.Set();
                    }
                    // Updated even if no client was notified, so the next event measures its range
                    // from this level.
                    m_lastNotifiedValue_mBA = newValue_mBA;
                }
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"{nameof(NLDSensorManager)}::{nameof(HandleEvent)} Call failed: {ex}", ServiceLogComponentsMask.NLD);
            }
        }

        /// <summary>
        /// The event thread is stopped first so HandleEvent cannot read reports while the sensor is
        /// being reconfigured. Any failing step returns early, leaving the sensor disarmed or
        /// unarmed with no event thread running.
        /// </summary>
        public CALRINO_NLDAPI_STATUS ReconfigureSensor()
        {
            // close thread
            m_NLDEventHandler.StopEventThread();

            var status = DisarmNLD();
            if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                return status;
            }
            // With no thresholds the sensor stays disarmed and no event thread is started, yet the
            // call still reports success.
            if (m_NLDConfigurator.CurrentConfiguration().Count == 0)
            {
                return status;
            }

            status = ConfigureNLD();
            if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                return status;
            }

            status = ArmNLD();
            if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                return status;
            }

            // A new AutoResetEvent is created on each reconfiguration and handed to both the
            // driver and the event thread.
            var newConfigurationEvent = new AutoResetEvent(false);
            status = RegisterCallback(newConfigurationEvent);
            if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                return status;
            }

            m_NLDEventHandler.StartEventThread(newConfigurationEvent, this.HandleEvent);

            return status;
        }

        /// <summary>
        /// Results are added in input order, one status per threshold. The returned status covers
        /// only the sensor reconfiguration, which runs at most once, after the loop. Thresholds
        /// added earlier in the same batch take part in collision checks for later ones.
        /// </summary>
        public CALRINO_NLDAPI_STATUS RegisterThresholds(List<NoiseLevelDetectorThreshold> _thresholdsToRegister, UInt64 _clientKey, out List<NLDConfigureStatus> resultsList)
        {
            resultsList = new List<NLDConfigureStatus>();
            bool reconfigure = false;
            foreach (var threshold in _thresholdsToRegister)
            {
                if (!m_NLDConfigurator.CheckThresholdCollision(threshold))
                {
                    resultsList.Add(NLDConfigureStatus.THRESHOLD_COLLISION);
                    continue;
                }

                // Contains uses value equality, so an identical threshold that is already
                // configured only adds this client to it, with no reconfiguration.
                if (m_NLDConfigurator.CurrentConfiguration().Contains(threshold))
                {
                    // No need to update config, simply register for events
                    NLDConfigureStatus status = m_clientManager.AddThresholdForClient(threshold, _clientKey);
                    resultsList.Add(status);
                    continue;
                }

                // We need to modify existing config to satisfy threshold
                if (m_NLDConfigurator.CurrentConfiguration().Count() + 1 > MAX_THRESHOLDS)
                {
                    resultsList.Add(NLDConfigureStatus.THRESHOLD_LIST_FULL);
                    continue;
                }

                // The threshold enters the sensor configuration only if the client manager
                // accepted it first.
                var registerStatus = m_clientManager.AddThresholdForClient(threshold, _clientKey);
                if (registerStatus == NLDConfigureStatus.SUCCESS)
                {
                    m_NLDConfigurator.CurrentConfiguration().Add(threshold);
                    reconfigure = true;
                }
                resultsList.Add(registerStatus);
            }

            return reconfigure ? ReconfigureSensor() : CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
        }

        /// <summary>
        /// A threshold leaves the configuration only when the client manager reports that no client
        /// still needs it. That status is reported to the caller as SUCCESS.
        /// </summary>
        public CALRINO_NLDAPI_STATUS UnregisterThresholds(List<NoiseLevelDetectorThreshold> _thresholdsIdsToUnregister, UInt64 _clientKey, out List<NLDConfigureStatus> resultsList)
        {
            resultsList = new List<NLDConfigureStatus>();
            bool reconfigureNeeded = false;
            foreach (var threshold in _thresholdsIdsToUnregister)
            {
                if (m_NLDConfigurator.CurrentConfiguration().Contains(threshold))
                {
                    var unregisterStatus = m_clientManager.UnregisterThresholdForClient(threshold, _clientKey);
                    if (unregisterStatus == NLDConfigureStatus.THRESHOLD_NO_LONGER_NEEDED)
                    {
                        unregisterStatus = NLDConfigureStatus.SUCCESS;
                        m_NLDConfigurator.CurrentConfiguration().Remove(threshold);
                        reconfigureNeeded = true;
                    }
                    resultsList.Add(unregisterStatus);
                    continue;
                }
                resultsList.Add(NLDConfigureStatus.THRESHOLD_NOT_FOUND);
            }
            return reconfigureNeeded ? ReconfigureSensor() : CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
        }

        public bool IsNLDModuleFound()
        {
            return m_NLDMode != Guid.Empty && m_NLDModule != Guid.Empty;
        }

        /// <summary>
        /// ALREADY_DONE is mapped to success, so repeated arm or disarm calls succeed. Unlike
        /// configure, this only needs the mode Guid.
        /// </summary>
        public CALRINO_NLDAPI_STATUS ArmNLD()
        {
            if (m_NLDMode == Guid.Empty)
            {
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            var result = m_ksProperty.NLDArm(m_currentEnpointProxy, m_NLDMode);
            if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_ALREADY_DONE)
            {
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }
            return result;
        }

        public CALRINO_NLDAPI_STATUS DisarmNLD()
        {
            if (m_NLDMode == Guid.Empty)
            {
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            var result = m_ksProperty.NLDDisarm(m_currentEnpointProxy, m_NLDMode);
            if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_ALREADY_DONE)
            {
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }
            return result;
        }

        public CALRINO_NLDAPI_STATUS ConfigureNLD()
        {
            if (m_NLDMode == Guid.Empty || m_NLDModule == Guid.Empty)
            {
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            // GetConfig sorts the live threshold list as a side effect before serializing it.
            var configToSend = m_NLDConfigurator.GetConfig();

            return m_ksProperty.NLDConfigure(m_currentEnpointProxy, m_NLDMode, m_NLDModule, KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeACA, 2, configToSend.ToByteArray());
        }

        public CALRINO_NLDAPI_STATUS GetReport(out NLDClientReport _report, out NLDNotificationMask _notificationMask)
        {
            // The out parameters are set before any check, so callers get default values on
            // failure.
            _report = new NLDClientReport();
            _notificationMask = NLDNotificationMask.None;
            if (m_NLDMode == Guid.Empty || m_NLDModule == Guid.Empty)
            {
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            if (CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS ==
                m_ksProperty.NLDGetPayload(m_currentEnpointProxy, m_NLDMode, m_NLDModule, out var payload))
            {
                _report.currentNoiseLevel_mBA = payload.nldResult.currentNoiseLevel_mBA;
                _report.detectedNoiseThreshold.threshold_mBA = payload.nldResult.crossedNoiseThreshold_mBA;
                // The driver reports only the crossed level, so the hysteresis in the report is
                // always 0.
                _report.detectedNoiseThreshold.histeresis_mBA = 0;
                _notificationMask = payload.nldResult.notificationMask;

                AudioServiceLogger.Instance.LogInfoMessage($"Received report: {payload}", ServiceLogComponentsMask.NLD);
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }
            else
            {
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }
        }

        public CALRINO_NLDAPI_STATUS RegisterCallback(AutoResetEvent _event)
        {
            if (m_NLDMode == Guid.Empty || m_NLDModule == Guid.Empty)
            {
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }
            // DangerousGetHandle adds no reference to the handle, so the event must not be
            // disposed while the driver may still signal it.
            IntPtr handler = _event.SafeWaitHandle.DangerousGetHandle();
            return m_ksProperty.NLDModuleRegisterEvent(m_currentEnpointProxy, m_NLDMode, m_NLDModule, handler);
        }

        /// <summary>
        /// Stops the event thread before disarming so that no handler runs during teardown. A
        /// failed disarm is only logged as a warning.
        /// </summary>
        public void Dispose()
        {
            m_NLDEventHandler.StopEventThread();
            var status = DisarmNLD();
            if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogWarningMessage($"Failed to disarm NLD with status {status}.", ServiceLogComponentsMask.AudioService);
            }
        }
    }
}
