/*
 * Drives one noise-level-detection module on a kernel-streaming endpoint. Each reconfiguration
 * disarms the module, writes a new configuration, arms it again and registers a Win32 event handle
 * with the driver. A background thread then waits on that event, fetches each notification payload
 * and passes it to the detection handler. m_event is shared by the driver registration, the wait
 * thread and disposal, and m_eventRegistered records whether the driver still holds the handle.
 * Configure always stops the wait thread before touching the module, and Dispose takes the same
 * steps in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using MiteRia.DataTypes.KsProperty;
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.Configuration;
using MiteRia.NoiseLevelDetector.KsProperty;
using MiteRia.NoiseLevelDetector.Registry;
using MiteRia.Core.EndpointManagement;
using MiteRia.Feature.ModuleLayer;


namespace MiteRia.NoiseLevelDetector.NLDSensorManagement
{
    public class NLDModuleController : IModuleController<NLDConfig>, IDisposable
    {
        private readonly INLDFeatureRegistryController m_registryController;
        private readonly INLDKsProperty m_ksProperty;
        private readonly IKsEndpointProxy m_endpoint;
        private readonly IDetectionEventHandler<Calrino_NLD_Event_Notification_Payload2> m_eventHandler;

        private readonly Guid m_NLDModule;
        private readonly Guid m_NLDMode;

        /// <summary>
        /// Auto-reset event whose raw handle is given to the driver. StopEventThread also sets it
        /// to wake the wait thread.
        /// </summary>
        private AutoResetEvent m_event;
        /// <summary>
        /// Changes only when a register or unregister call returns success, so it stays true after
        /// a failed unregistration.
        /// </summary>
        private bool m_eventRegistered;

        private Thread m_eventWaitThread;
        /// <summary>
        /// Volatile because it is written by the thread calling Configure or Dispose and read by
        /// the wait thread inside its loop.
        /// </summary>
        private volatile bool m_stopThread;

        private bool m_disposed;

        public NLDModuleController(INLDFeatureRegistryController _registryController,
                                   INLDKsProperty _ksProperty,
                                   IKsEndpointProxy _endpointProxy,
                                   IDetectionEventHandler<Calrino_NLD_Event_Notification_Payload2> _eventHandler,
                                   Dictionary<Guid, List<Guid>> _NLDCaps)
        {
            m_registryController = _registryController;
            m_ksProperty = _ksProperty;
            m_endpoint = _endpointProxy;
            m_eventHandler = _eventHandler;

            m_event = new AutoResetEvent(false);

            // The capabilities map must hold exactly one mode, and that mode exactly one module.
            // For example, {modeA: [mod1]} is accepted, while two modes, or {modeA: [mod1, mod2]},
            // throw.
            if (_NLDCaps.Keys.Count != 1)
            {
                throw new InvalidOperationException(string.Format("Unexpected number of modes supporting NLD: {0}.", _NLDCaps.Keys.Count));
            }
            var modules = _NLDCaps[_NLDCaps.Keys.First()];
            if (modules.Count != 1)
            {
                throw new InvalidOperationException(string.Format("Unexpected number of NLD modules: {0}.", modules.Count));
            }
            m_NLDModule = modules[0];
            m_NLDMode = _NLDCaps.Keys.First();
        }

        /// <summary>
        /// Dispose API
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    // The wait thread is stopped first so it is no longer fetching payloads while
                    // the module is disarmed and the event is unregistered.
                    StopEventThread();

                    ChangeNLDState(false);

                    // The handle is closed only once the driver no longer holds its raw value.
                    SetCallbackEvent(false);
                    // If unregistration did not succeed, the flag is still true and the handle is
                    // left open.
                    if (!m_eventRegistered)
                    {
                        m_event.Close();
                    }
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Returns true only if every step that ran succeeded; the first failing status ends the
        /// chain and is logged. The steps run in order: disarm, configure, arm, register the event,
        /// then start the thread. The thread starts only after registration succeeds. With an empty
        /// threshold set the module stays disarmed and the event is unregistered. In that case the
        /// result reflects only the disarm status, because the unregister status is not checked.
        /// </summary>
        public bool Configure(NLDConfig _config)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Module reconfiguration started.", ServiceLogComponentsMask.NLD);

            StopEventThread();

            CALRINO_NLDAPI_STATUS result = ChangeNLDState(false);

            if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                if (_config.Thresholds.Any())
                {
                    result = ConfigureNLD(_config);

                    if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                    {
                        result = ChangeNLDState(true);

                        if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                        {
                            result = SetCallbackEvent(true);
                            if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                            {
                                StartEventThread();
                            }
                        }
                    }
                }
                else
                {
                    SetCallbackEvent(false);
                }
            }

            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Module reconfiguration finished with status: {0}.", result), ServiceLogComponentsMask.NLD);
            return result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
        }

        /// <summary>
        /// ALREADY_DONE is mapped to success, so disarming an idle module, as on the first
        /// Configure call, does not stop reconfiguration.
        /// </summary>
        private CALRINO_NLDAPI_STATUS ChangeNLDState(bool _arm)
        {
            CALRINO_NLDAPI_STATUS result = _arm 
                ? m_ksProperty.NLDArm(m_endpoint, m_NLDMode) 
                : m_ksProperty.NLDDisarm(m_endpoint, m_NLDMode);

            if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_ALREADY_DONE)
            {
                result = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }

            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("NLD {0} status: {1}.", _arm ? "arm" : "disarm", result), ServiceLogComponentsMask.NLD);

            return result;
        }

        CALRINO_NLDAPI_STATUS ConfigureNLD(NLDConfig _config)
        {
            // configSize is the marshalled size of the blob structure. The thresholds array always
            // has 10 slots, and thresholdsCount tells how many of them hold data; unused slots
            // keep default values. The loop below therefore needs at most 10 thresholds, because
            // an 11th index would be out of range.
            var nldConfig = new NLDConfigStructure
            {
                signature = 0x787658,
                configSize = (uint)Marshal.SizeOf(typeof(NLDConfigBlobStructure)),
                configBlob =
                {
                    notificationMask = _config.NotificationMask,
                    interval = m_registryController.GetNLDInterval(),
                    measurePeriod_ms = m_registryController.GetNLDMeasurePeriod(),
                    thresholdMinInterval = m_registryController.GetNLDThresholdMinInterval(),
                    thresholdsCount = (ushort)_config.Thresholds.Count(),
                    thresholds = new NoiseLevelDetectorThreshold[10]
                }
            };

            // Sorted in ascending order, so slot 0 holds the lowest level. For example, input
            // levels 70000 and 50000 are stored as [50000, 70000]. The query is deferred, so Count
            // and ElementAt re-evaluate it on each pass.
            var thresholds = _config.Thresholds.OrderBy(t => t.threshold_mBA);
            for (int i = 0; i < thresholds.Count(); i++)
            {
                nldConfig.configBlob.thresholds[i] = thresholds.ElementAt(i);
            }
               
            // The whole structure is serialized to bytes and sent to the driver together with the
            // mode, the module and the module type.
            CALRINO_NLDAPI_STATUS res = m_ksProperty.NLDConfigure(
                m_endpoint,
                m_NLDMode,
                m_NLDModule,
                KsCalrinoAudioProcessing.IapModuleType.IapModuleTypeACA,
                2, // channel count
                nldConfig.ToByteArray());

            AudioServiceLogger.Instance.LogInfoMessage(string.Format("NLD configuration status: {0}", res), ServiceLogComponentsMask.NLD);
            return res;
        }

        CALRINO_NLDAPI_STATUS SetCallbackEvent(bool _register)
        {
            // If the event is already in the requested state, the method returns success without
            // calling the driver. This lets Dispose and an empty-threshold Configure call it
            // unconditionally.
            if ((_register && m_eventRegistered) || (!_register && !m_eventRegistered))
            {
                AudioServiceLogger.Instance.LogInfoMessage("NLD event " + (_register ? "registration" : "unregistration") + " skipped, already in desired state.", ServiceLogComponentsMask.NLD);
                return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }

            // The raw handle is passed to the driver, which signals it. The SafeWaitHandle stays
            // owned here and is closed only in Dispose.
            var eventHandle = m_event.SafeWaitHandle.DangerousGetHandle();

            CALRINO_NLDAPI_STATUS result = _register 
                ? m_ksProperty.NLDModuleRegisterEvent(m_endpoint, m_NLDMode, m_NLDModule, eventHandle) 
                : m_ksProperty.NLDModuleUnregisterEvent(m_endpoint, m_NLDMode, m_NLDModule, eventHandle);

            if (result == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                m_eventRegistered = _register;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("NLD event {0}registration status: {1}", _register ? "" : "un", result), ServiceLogComponentsMask.NLD);
            return result;
        }

        private void StartEventThread()
        {
            // The flag is cleared before the new thread starts, so a previous stop request does
            // not end the new loop at once. The thread is a default foreground thread.
            m_stopThread = false;
            m_eventWaitThread = new Thread(() => WaitForEvent());
            m_eventWaitThread.Start();
        }

        private void StopEventThread()
        {
            if (m_eventWaitThread != null)
            {
                // The flag is set before Set, so the woken thread sees the stop request and leaves
                // its loop. Join then blocks until it has exited.
                m_stopThread = true;
                m_event.Set();
                m_eventWaitThread.Join();
                // Clears a driver signal that arrived after the thread exited, so the next wait
                // thread does not fetch a payload as soon as it starts.
                m_event.Reset();
                m_eventWaitThread = null;
            }
        }

        private void WaitForEvent()
        {
            AudioServiceLogger.Instance.LogInfoMessage("NLD notification thread started.", ServiceLogComponentsMask.NLD);

            while (!m_stopThread)
            {
                m_event.WaitOne();

                // The flag is checked again after each wake to tell a stop request from a driver
                // notification.
                if (!m_stopThread)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("NLD notification signalled.", ServiceLogComponentsMask.NLD);

                    Calrino_NLD_Event_Notification_Payload2 payload;
                    // The handler runs on this thread. A failed payload read is only logged, and
                    // the loop goes back to waiting.
                    CALRINO_NLDAPI_STATUS status = m_ksProperty.NLDGetPayload(m_endpoint, m_NLDMode, m_NLDModule, out payload);
                    if (status == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                    {
                        m_eventHandler.HandleNotification(payload);
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(string.Format("Failed to get NLD payload, status: {0}.", status), ServiceLogComponentsMask.NLD);
                    }
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage("NLD notification thread cancelled.", ServiceLogComponentsMask.NLD);
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage("NLD notification thread stopped.", ServiceLogComponentsMask.NLD);
        }
    }    
}
