/*
 * Drives the ACA detector through an RPC proxy. Configure passes the requested scenes and events
 * to the configurator, instantiates the detector when a non-empty configuration arrives, and
 * deinstantiates it when both lists become empty. While the detector is instantiated, a dedicated
 * thread blocks on the proxy's notification call, turns each notification into an
 * AcaDetectionReport through the result interpreter, and hands it to the event handler. Start-up
 * runs in the order thread, registration, instantiation and rolls back on failure; shut-down runs
 * in reverse and stops the thread last. m_isInstantiated records which of the two states the
 * detector is in.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Detector;
using MiteRia.Detector.RPC;
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Feature.ModuleLayer;
using MiteRia.Logger;
using MiteRia.Aca2.Aca2Result;

namespace MiteRia.Aca2.Aca2Config
{
    /// <summary>
    /// Manages the ACA lifetime.
    /// </summary>
    public class AcaModuleController : IModuleController<AcaConfigStruct>, IDisposable
    {
        public AcaModuleController(IRpcDetectorProxy _rpcDetectorProxy,
            IAca2Configurator _configurator,
            IAca2ResultInterpreter _aca2ResultInterpreter,
            IDetectionEventHandler<AcaDetectionReport> _eventHandler)
        {
            m_rpcDetectorProxy = _rpcDetectorProxy;
            m_configurator = _configurator;
            m_aca2ResultInterpreter = _aca2ResultInterpreter;
            m_eventHandler = _eventHandler;
            m_isInstantiated = false;
        }

        #region IDisposable Support

        /// <summary>
        /// m_disposed makes repeated calls no-ops, and teardown runs only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    //Dispose managed state (managed objects).

                    // It's possible the ACA has been left in instantiated state and should be deinstantiated during dispose.
                    if (m_isInstantiated)
                        DeinitACA();
                }

                // Not disposing anything unmanaged at this time.

                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

        /// <summary>
        /// The two flags give four cases. Instantiated with empty lists deinstantiates; not
        /// instantiated with non-empty lists instantiates; instantiated with non-empty lists only
        /// reconfigures; not instantiated with empty lists does nothing. Any exception, including
        /// one from null lists reaching Any, is logged and reported as false instead of
        /// propagating.
        /// </summary>
        public bool Configure(AcaConfigStruct _config)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "Entry. Config:\nscenes: " +
                       (_config.AcaSceneList != null ? string.Join(", ", _config.AcaSceneList) : "null") +
                       "\nevents: " +
                       (_config.AcaEventList != null ? string.Join(", ", _config.AcaEventList) : "null"),
                ServiceLogComponentsMask.Aca);

            bool isConfigured = false;
            try
            {
                bool shouldDeinstantiate = !_config.AcaSceneList.Any() && !_config.AcaEventList.Any();
                if (!shouldDeinstantiate)
                {
                    // Configuration is required only if scenes or events are to be detected.
                    m_configurator.ConfigureAca(_config.AcaSceneList, _config.AcaEventList);
                }

                // Configuration runs before InitACA, so a newly instantiated detector starts with
                // the requested lists. If ConfigureAca throws, the instantiation state is left
                // unchanged.
                if (m_isInstantiated && shouldDeinstantiate)
                    DeinitACA();
                else if (!m_isInstantiated && !shouldDeinstantiate)
                    InitACA();

                // If we made it here then everything is OK.
                isConfigured = true;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception thrown during configuration: {e}.",
                    ServiceLogComponentsMask.Aca);
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Exit, configured: {isConfigured}.",
                ServiceLogComponentsMask.Aca);

            return isConfigured;
        }

        /// <summary>
        /// Each start creates a fresh CancellationTokenSource, because a cancelled source cannot be
        /// reset.
        /// </summary>
        private void StartWaitingForNotifications()
        {
            m_cancellationTokenSource = new CancellationTokenSource();
            m_eventWaitThread = new Thread(() => WaitForEvent(m_cancellationTokenSource.Token));
            m_eventWaitThread.Start();
        }

        /// <summary>
        /// A cooperative stop is tried first by cancelling the pending notification call on the
        /// proxy. Only if that request fails is the token cancelled, which makes the thread's
        /// Task.WaitAny throw OperationCanceledException. Join blocks until the thread exits, and
        /// clearing the field makes a second call a no-op.
        /// </summary>
        private void StopWaitingForNotifications()
        {
            if (m_eventWaitThread != null)
            {
                var retVal = m_rpcDetectorProxy.CancelGetNotificationDataAsync(Aca2Constants.AppID);
                if (retVal != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                                $"ACA cancel get notification request failed" +
                                $" with status: {retVal}.",
                                ServiceLogComponentsMask.Aca);

                    // Forcefully cancel the wait thread and wait until it comes back.
                    m_cancellationTokenSource.Cancel();
                }

                // Wait until the thread is completed.
                m_eventWaitThread.Join();
                m_eventWaitThread = null;
            }   
        }

        /// <summary>
        /// On any failure, the catch undoes registration if it happened, stops the thread and
        /// rethrows to Configure, which reports false. m_isInstantiated stays false, so the next
        /// non-empty Configure retries from the start.
        /// </summary>
        private void InitACA()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Initializing ACA detector.",
               ServiceLogComponentsMask.Aca);

            bool notificationRegistered = false;
            try
            {
                // Start waiting for notifications first. Otherwise, we might miss some notifications.
                StartWaitingForNotifications();

                var retVal = m_rpcDetectorProxy.RegisterForDetectorNotifications(Aca2Constants.AppID,
                Aca2Constants.AcaModuleGuid);

                if (retVal != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                    throw new InvalidOperationException($"Failed to register for ACA notifications: {retVal}");

                // Tells the catch block that registration succeeded and must be undone; if
                // registration fails, this stays false and no unregister is attempted there.
                notificationRegistered = true;

                retVal = m_rpcDetectorProxy.InstantiateDetector(Aca2Constants.AppID, Aca2Constants.AcaModuleGuid);

                if (retVal != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                {
                    m_rpcDetectorProxy.UnregisterForDetectorNotifications(Aca2Constants.AppID,
                        Aca2Constants.AcaModuleGuid);
                    throw new InvalidOperationException($"Failed to instantiate ACA detector: {retVal}");
                }
            }
            catch (Exception e)
            {
                if (notificationRegistered)
                {
                    m_rpcDetectorProxy.UnregisterForDetectorNotifications(Aca2Constants.AppID,
                        Aca2Constants.AcaModuleGuid);
                }

                StopWaitingForNotifications();

                // Rethrow the same exception.
                throw e;
            }

            m_isInstantiated = true;
        }

        /// <summary>
        /// Failed statuses from deinstantiating or unregistering are logged rather than thrown, so
        /// the sequence still goes on to stop the thread and clear m_isInstantiated.
        /// </summary>
        private void DeinitACA()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Deinitializing ACA detector.",
               ServiceLogComponentsMask.Aca);

            var retVal = m_rpcDetectorProxy.DeinstantiateDetector(Aca2Constants.AppID, Aca2Constants.AcaModuleGuid);
            if (retVal != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to deinstantiate ACA detector: {retVal}",
                    ServiceLogComponentsMask.Aca);
            }

            retVal = m_rpcDetectorProxy.UnregisterForDetectorNotifications(Aca2Constants.AppID,
                Aca2Constants.AcaModuleGuid);
            if (retVal != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to unregister for ACA notifications: {retVal}",
                    ServiceLogComponentsMask.Aca);
            }

            // The notification thread is stopped only at this point, to ensure that after unregistering, there are
            // no further notifications.
            StopWaitingForNotifications();

            // The detector should only go to deinstantiated state if after ACA configuration no scenes or events are
            // required anymore. There is no point of keeping the detector instantiated if no scenes and events are
            // needed.
            m_isInstantiated = false;
        }

        /// <summary>
        /// Runs on the dedicated thread until cancellation or the first error. Every failure path
        /// logs and breaks, so after an error this thread delivers no further notifications.
        /// </summary>
        private void WaitForEvent(CancellationToken cancellationToken)
        {
            AudioServiceLogger.Instance.LogInfoMessage("ACA notification thread started.", ServiceLogComponentsMask.Aca);

            while (!cancellationToken.IsCancellationRequested)
            {
                // Create the detector engine status.
                var detectorEngineStatus = new Calrino_Detector_Engine_Status();

                try
                {
                    // Wait synchronously for ACA notification, but make it cancelable.
                    var retVal = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                    var detectorId = Guid.Empty;
                    // Both locals are created fresh on each pass and captured by the lambda, so
                    // the values the proxy writes through its ref parameters are visible here once
                    // the task completes.
                    var taskToRun = Task.Run(() => m_rpcDetectorProxy.GetNotificationDataAsync(Aca2Constants.AppID,
                        ref detectorId, ref detectorEngineStatus));
                    var taskArray = new[] { taskToRun };
                    // If the token is cancelled while waiting, WaitAny throws
                    // OperationCanceledException, which the catch below treats as a normal exit.
                    Task.WaitAny(taskArray, cancellationToken);

                    // This covers a cancellation that lands just after WaitAny returns; the task's
                    // result is then ignored.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // Not checking taskToRun.Result in this case.
                        AudioServiceLogger.Instance.LogInfoMessage(
                            "ACA notification thread cancellation requested.",
                            ServiceLogComponentsMask.Aca);
                        break;
                    }
                    else
                    {
                        retVal = taskToRun.Result;
                    }
                    // CALLBACK_UNREGISTERED is treated as an orderly end of waiting and logged as
                    // information. Other non-success statuses are logged as errors.
                    if (retVal == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_CALLBACK_UNREGISTERED)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage(
                            $"Aca2 Wait for notification data call cancelled, status: {retVal}",
                            ServiceLogComponentsMask.Aca);
                        break;
                    }
                    else if (retVal != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                    {
                        throw new InvalidOperationException($"Aca2 Wait for notification data call failed, status: {retVal}");
                    } 
                    else if (detectorId != Aca2Constants.AcaModuleGuid)
                    {
                        // A notification for any other detector id is treated as an error and ends
                        // the loop.
                        throw new InvalidOperationException($"Notification for another detector: {detectorId}");
                    }

                    AudioServiceLogger.Instance.LogInfoMessage($"Notification received {detectorEngineStatus}",
                        ServiceLogComponentsMask.Aca);

                    // A notification was received, so proceed to processing.
                    var acaResult = new AcaDetectionReport();
                    // The interpreter writes the header and results through out parameters
                    // directly into the report's fields.
                    m_aca2ResultInterpreter.GetAcaStatusFromDetectorStatus(detectorEngineStatus,
                        out acaResult.AcaDetectorReportsHeader, out acaResult.AcaDetectorResults);

                    // The handler runs on this thread, so a slow handler delays the next wait and
                    // an exception from it ends the loop.
                    m_eventHandler.HandleNotification(acaResult);
                }
                catch (OperationCanceledException)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        "ACA notification thread cancellation requested.",
                        ServiceLogComponentsMask.Aca);
                    break;
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                                $"Aca2 Wait for notification data call failed, inner msg: {e}",
                                ServiceLogComponentsMask.Aca);
                    break;
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage("ACA notification thread stopped.",
            ServiceLogComponentsMask.Aca);
        }

        private readonly IRpcDetectorProxy m_rpcDetectorProxy;
        private readonly IAca2Configurator m_configurator;
        private readonly IAca2ResultInterpreter m_aca2ResultInterpreter;
        private readonly IDetectionEventHandler<AcaDetectionReport> m_eventHandler;
        /// <summary>
        /// Set only after InitACA fully succeeds and cleared at the end of DeinitACA. Configure and
        /// Dispose use it to choose between init, deinit and no action.
        /// </summary>
        private bool m_isInstantiated;

        // The thread which waits for events from ACA.
        private Thread m_eventWaitThread;

        // The variables needed to make the thread cancelable.
        private CancellationTokenSource m_cancellationTokenSource;

        private bool m_disposed;
    }
}
