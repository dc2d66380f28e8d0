/*
 * Reacts to endpoint notifications from an action scheduler and moves the WOV stream between
 * endpoints through the driver controller. Added, removed and state-changed events for capture
 * devices update the driver's device cache, and a removal that leaves zero devices signals a
 * migration error. A default device change stops any created stream, activates the new endpoint
 * and signals its KS status. MigrateHpalToLpal and RevertHpal2LpalMigration work as a pair: the
 * first records the active endpoint and what it did in m_currentDeviceId and m_streamAction, and
 * the second reads both to undo it, so it must be called after the first. A stop-stream request
 * from the stream controller clears the recorded action.
 */
using System;
using System.Diagnostics;
using System.Threading;
using MiteRia.Controllers.IoctlControl;
using MiteRia.Core.Controllers.DriverControl;
using MiteRia.Core.Controllers.StreamAndNotificationsControl;
using MiteRia.Core.Controllers.StreamControl;
using MiteRia.DataTypes;
using MiteRia.DataTypes.ComTypes;
using MiteRia.EndpointTracking;
using MiteRia.Logger;
using CalrinoAudioTypes;

namespace MiteRia.Core.Controllers.EndpointControl
{
    #region Public Classes

    public sealed class CoreEndpointActionController : ICoreEndpointActionController
    {
        #region Private Enums
        /// <summary>
        /// Records what MigrateHpalToLpal did, so RevertHpal2LpalMigration knows which undo to run.
        /// </summary>
        private enum StreamAction
        {
            /// <summary>
            /// The HP stream was stopped because no low power capable endpoint existed; the revert
            /// recreates it on the saved endpoint.
            /// </summary>
            Suspended,
            /// <summary>
            /// A default device change to a low power capable endpoint was scheduled; the revert
            /// schedules a change back to the saved endpoint.
            /// </summary>
            Migrated,
            /// <summary>
            /// Nothing to undo; the revert only clears the saved endpoint id.
            /// </summary>
            None
        }

        #endregion

        #region Private Fields

        private readonly IEndpointActionScheduler m_actionScheduler;
        private readonly ICoreStreamAndNotificationsManager m_notificationsManager;
        private readonly ICoreDriverController m_driverController;
        private readonly IStreamController m_streamController;

        private bool m_disposed;

        /// <summary>
        /// Endpoint that was active before migration; empty means nothing is recorded, and it is
        /// passed by ref to GetActiveEndpointId to be filled in.
        /// </summary>
        private string m_currentDeviceId = string.Empty;
        private StreamAction m_streamAction = StreamAction.None;

        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Event subscriptions are made here and removed in Dispose, so handlers run on whatever
        /// thread the scheduler and the stream controller raise them from.
        /// </summary>
        public CoreEndpointActionController(IStreamController _streamController,
            ICoreStreamAndNotificationsManager _notificationsManager,
            ICoreDriverController _driverController,
            IEndpointActionScheduler _endpointActionScheduler)
        {
            m_actionScheduler = _endpointActionScheduler;

            m_actionScheduler.DefaultDeviceChanged += OnDefaultDeviceChange;
            m_actionScheduler.DeviceAdded += OnDeviceAdded;
            m_actionScheduler.DeviceRemoved += OnDeviceRemoved;
            m_actionScheduler.DeviceStateChanged += OnDeviceStateChanged;

            m_streamController = _streamController;
            m_streamController.OnStopStreamRequest += ResetStreamAction;

            m_notificationsManager = _notificationsManager;
            m_driverController = _driverController;

            // True is passed to the scheduler's Suspend when streaming starts and false when it
            // stops.
            m_notificationsManager.StreamingStarted +=
                (o, a) => { m_actionScheduler.Suspend(true); };
            m_notificationsManager.StreamingStopped +=
                (o, a) => { m_actionScheduler.Suspend(false); };
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dispose CoreEndpointActionController.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed) return;

            m_actionScheduler.DefaultDeviceChanged -= OnDefaultDeviceChange;
            m_actionScheduler.DeviceAdded -= OnDeviceAdded;
            m_actionScheduler.DeviceRemoved -= OnDeviceRemoved;
            m_actionScheduler.DeviceStateChanged -= OnDeviceStateChanged;

            m_streamController.OnStopStreamRequest -= ResetStreamAction;

            m_disposed = true;
        }

        /// <summary>
        /// Suspends HP stream (if streaming) and migrates to LPAL device.
        /// </summary>
        public void MigrateHpalToLpal()
        {
            // State from any earlier cycle is dropped first, so a revert after an early return
            // does nothing.
            m_currentDeviceId = string.Empty;
            m_streamAction = StreamAction.None;
            if (!m_streamController.IsStreamCreated)
            {
                return;
            }

            // Captured before any change so the revert can return to this endpoint.
            m_driverController.GetActiveEndpointId(ref m_currentDeviceId);

            // A low power capable endpoint needs no migration; clearing the id and leaving the
            // action at None makes the later revert a no-op.
            if (m_driverController.IsLpCapableDevice(m_currentDeviceId))
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Device: {m_currentDeviceId} is low power capable. Skipping device change",
                    ServiceLogComponentsMask.AudioService);
                m_currentDeviceId = string.Empty;
                return;
            }

            AudioServiceLogger.Instance.LogInfoMessage(
                $"Default endpoint id before hpal to lpal migration: {m_currentDeviceId}.",
                ServiceLogComponentsMask.AudioService);

            var lpalDeviceId = m_driverController.GetFirstLpCapableArrayEndpointId();
            if (string.IsNullOrEmpty(lpalDeviceId))
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "There is no lp capable device in system.",
                    ServiceLogComponentsMask.AudioService);

                // Without any low power capable endpoint the stream is stopped instead and the
                // action becomes Suspended.
                StopHpStream();
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Migrating to lp capable endpoint: {lpalDeviceId}.",
                    ServiceLogComponentsMask.AudioService);

                // The action is set before scheduling so it is already recorded when the scheduled
                // change is handled.
                m_streamAction = StreamAction.Migrated;
                m_actionScheduler.Schedule(DeviceEventType.DefaultDeviceChange, new DeviceEventInfo(lpalDeviceId));
            }
        }

        public void RevertHpal2LpalMigration()
        {
            // Starts as success, so only a failed CreateKsStream in the Suspended branch leads to
            // SignalError below.
            CalrinoAudioTypes.eAudioErrorCodes result = CalrinoAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS;

            if (m_streamAction == StreamAction.Suspended)
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Recreating HP stream after connected standby transition on endpoint: {m_currentDeviceId}.",
                    ServiceLogComponentsMask.AudioService);

                var ksStatus = new KsStatus();

                // Polling due to new driver required API changes 
                ushort retry = 0;
                var statusRetrieved = false;

                // Polls until GetKsStatus succeeds: retry is compared then incremented, so values
                // 0 to 10 pass, giving at most 12 calls and 11 sleeps of 250 ms, about 2.75 s.
                // DriverController.GetKsStatus returns false while Ks control is inactive and
                // rethrows driver exceptions, which are not caught here.
                while (!(statusRetrieved = m_driverController.GetKsStatus(ksStatus, m_currentDeviceId)) && retry++ <= 10)
                {
                    Thread.Sleep(250);
                }

                if (!statusRetrieved)
                {
                    // Returning here skips the reset below, so the action stays Suspended and the
                    // saved id is kept for a later call.
                    return;
                }

                // Recreates the stream with the retrieved status and the speech mode from the
                // stream controller's startup configuration.
                result = m_streamController.CreateKsStream(ksStatus, m_streamController.StreamStartupConfig.SpeechMode);
            }
            else if (m_streamAction == StreamAction.Migrated)
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Reverting default endpoint ({m_currentDeviceId}) change after connected standby transition.",
                    ServiceLogComponentsMask.AudioService);

                m_actionScheduler.Schedule(DeviceEventType.DefaultDeviceChange, new DeviceEventInfo(m_currentDeviceId));
            }

            // Reset after either branch so a second revert does nothing.
            m_streamAction = StreamAction.None;
            m_currentDeviceId = string.Empty;

            if (result != CalrinoAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Failed to recreate suspended stream, result: {result}.",
                    ServiceLogComponentsMask.AudioService);

                m_notificationsManager.SignalError(result);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Resets current stream migration state.
        /// </summary>
        private void ResetStreamAction(object _sender, EventArgs _eventArgs)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                $"Resetting stream action, previous state: {m_streamAction}.",
                ServiceLogComponentsMask.AudioService);

            // A stop request means there is no stream to restore, so a later revert neither
            // recreates nor reschedules.
            m_streamAction = StreamAction.None;
        }

        /// <summary>
        /// Handles default device change notification.
        /// </summary>
        private void OnDefaultDeviceChange(object _sender, DeviceEventArgs _e)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"OnDefaultDeviceChange: {_e.DeviceId}",
                ServiceLogComponentsMask.AudioService);

            // Any failure of the switch, including a caught exception, is reported as an endpoint
            // migration error.
            if (!HandleDefaultDeviceChange(_e.DeviceId))
            {
                m_notificationsManager.SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION);
            }
        }

        /// <summary>
        /// Handles device addition notification.
        /// </summary>
        private void OnDeviceAdded(object _sender, DeviceEventArgs _e)
        {
            // Only capture devices are passed to the driver cache; all other endpoints are
            // ignored.
            if (!m_driverController.IsCaptureDevice(_e.DeviceId))
            {
                return;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"{nameof(OnDeviceAdded)}: {_e.DeviceId}",
                ServiceLogComponentsMask.AudioService);
            m_driverController.AddDevice(_e.DeviceId);
        }

        /// <summary>
        /// Handles device removal notification.
        /// </summary>
        private void OnDeviceRemoved(object _sender, DeviceEventArgs _e)
        {
            if (!m_driverController.IsCaptureDevice(_e.DeviceId))
            {
                return;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"{nameof(OnDeviceRemoved)}: {_e.DeviceId}",
                ServiceLogComponentsMask.AudioService);
            HandleDeviceRemoval(_e.DeviceId);
        }

        /// <summary>
        /// Handles device state change notification.
        /// </summary>
        private void OnDeviceStateChanged(object _sender, DeviceStateChangedEventArgs _e)
        {
            if (!m_driverController.IsCaptureDevice(_e.DeviceId))
            {
                return;
            }

            AudioServiceLogger.Instance.LogInfoMessage(
                $"{nameof(OnDeviceStateChanged)}: {_e.DeviceId}, {nameof(DeviceState)}: {_e.DeviceState}",
                ServiceLogComponentsMask.AudioService);

            // Active adds the device; NotPresent, Unplugged and Disabled go through the same
            // removal path as a removed device; any other state is ignored.
            switch (_e.DeviceState)
            {
                case DeviceState.Active:
                    m_driverController.AddDevice(_e.DeviceId);
                    break;
                case DeviceState.NotPresent:
                case DeviceState.Unplugged:
                case DeviceState.Disabled:
                    HandleDeviceRemoval(_e.DeviceId);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Switches WOV endpoint.
        /// </summary>
        /// <param name="_deviceId">Endpoint id.</param>
        /// <returns>True if endpoint has been switched; false otherwise.</returns>
        private bool SwitchWovEndpoint(string _deviceId)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Switching WOV endpoint to: {_deviceId}",
                ServiceLogComponentsMask.AudioService);

            // DriverController.ActivateDevice may initialize Ks control, retrying 40 times with
            // 250 ms sleeps (up to about 10 s), and then chooses the Oed or Hpal IOCTL control
            // from the low power capable flag. It returns true only if activation succeeded and Ks
            // control is active.
            var result = m_driverController.ActivateDevice(_deviceId);

            AudioServiceLogger.Instance.LogInfoMessage($"Switching WOV endpoint result: {result}",
                ServiceLogComponentsMask.AudioService);

            return result;
        }

        /// <summary>
        /// Handles device removal operation.
        /// </summary>
        private void HandleDeviceRemoval(string _deviceId)
        {
            try
            {
                // devicesLeft is the count still registered in the driver's cache after this
                // removal.
                m_driverController.RemoveDevice(_deviceId, out var devicesLeft);
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"{GetType().Name}.{nameof(HandleDeviceRemoval)}() DevicesLeft: {devicesLeft}",
                    ServiceLogComponentsMask.AudioService);

                // An empty cache leaves WOV with no endpoint, which is reported with the same
                // migration error code used for a failed default device change.
                if (devicesLeft == 0)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        "There's no endpoints left. Signal to cleaunp wov.",
                        ServiceLogComponentsMask.AudioService);
                    m_notificationsManager.SignalError(CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed so the event handler never throws back into
                // the scheduler.
                AudioServiceLogger.Instance.LogMessage($"Exception occured: {e}", EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
            }
        }

        /// <summary>
        /// Handles default device change operation,
        /// also signals endpoint migration, new stream configuration requested.
        /// </summary>
        /// <param name="_deviceId">Endpoint id.</param>
        /// <returns>True on success; false otherwise.</returns>
        private bool HandleDefaultDeviceChange(string _deviceId)
        {
            try
            {
                // The old stream is stopped before the endpoint switch; the one-second sleep that
                // follows gives audio engines time to deinitialize before activation.
                if (m_streamController.IsStreamCreated)
                {
                    m_streamController.StopKsStream();
                }

                // Wait some time to allow audio engines to deinitialize.
                Thread.Sleep(1000);

                // If activation fails the stream stays stopped and the caller signals the
                // migration error.
                if (!SwitchWovEndpoint(_deviceId))
                {
                    return false;
                }

                var ksStatus = new KsStatus();
                // No device id is passed, so the driver control picks the device; unless 24-bit
                // support has been set, the returned bit depth and container size are forced to
                // 16.
                if (!m_driverController.GetKsStatus(ksStatus))
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Failed to get new default endpoint configuration.",
                        ServiceLogComponentsMask.AudioService);
                    return false;
                }

                // The new endpoint's status is handed on so a matching stream configuration can be
                // requested.
                m_notificationsManager.SignalDefaultEndpointDeviceChanged(ksStatus);
                return true;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Exception occured: {e}", EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return false;
            }
        }

        /// <summary>
        /// Stops HP stream if it is running and sets new stream action state (Suspended).
        /// </summary>
        private void StopHpStream()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Stopping HP stream during connected standby.",
                ServiceLogComponentsMask.AudioService);
            m_streamController.StopKsStream();
            // Suspended is set after StopKsStream returns, so a ResetStreamAction raised during
            // that call cannot clear it.
            m_streamAction = StreamAction.Suspended;
        }

        #endregion
    }

    #endregion
}
