/*
 * Reacts to the scheduler's device events and to the HPAL/LPAL migration calls. Every public
 * method and device handler takes m_lock, so device events, migrations, reset and dispose never
 * interleave. Device removal moves the state machine to StreamSuspended and records the migration
 * error. A later added or activated low power capable capture device moves it to StreamResumed.
 * ResetStreamAction then clears the error and returns the state to Initial. The migration flag and
 * the suspended state together decide whether the monitor calls do anything.
 */
namespace MiteRia.EndpointTracking
{
    using System;
    using CalrinoAudioTypes;
    using MiteRia.ControlModuleWrapper.WovControl;
    using MiteRia.Controllers;
    using MiteRia.DataTypes;
    using MiteRia.DataTypes.ComTypes;
    using MiteRia.Logger;
    using MiteRia.MultiPa.WovSessions;

    /// <summary>
    /// Follows the audio endpoints for the WoV stack: the driver is told about capture endpoints
    /// that come and go; when the WoV endpoint goes away the stream is suspended and the clients
    /// learn of the migration (through the reporting policy), and when a low power capable one
    /// comes back it is activated. Monitor off moves a running high power (HPAL) stream back to
    /// the low power (LPAL) listener, monitor on reverts that.
    /// </summary>
    public class EndpointActionController : IDisposable
    {
        private readonly IControl m_control;
        private readonly IStreamAndNotificationReader m_reader;
        private readonly IWovSessionManager m_sessionManager;
        private readonly IIntelWovControl m_driverControl;
        private readonly IEndpointActionScheduler m_scheduler;
        private readonly IEndpointMigrationErrorReportingPolicy m_errorReportingPolicy;
        private readonly IEndpointMigrationStateMachine m_stateMachine;
        private readonly object m_lock = new object();
        /// <summary>
        /// True from MigrateHpalToLpal until RevertHpal2LpalMigration, which makes both calls
        /// idempotent.
        /// </summary>
        private bool m_isMigratedToLpal;
        private bool m_disposed;

        public EndpointActionController(IControl _control, IStreamAndNotificationReader _reader, IWovSessionManager _sessionManager,
            IIntelWovControl _driverControl, IEndpointActionScheduler _scheduler, IEndpointMigrationErrorReportingPolicy _errorReportingPolicy,
            IEndpointMigrationStateMachine _stateMachine)
        {
            m_control = _control;
            m_reader = _reader;
            m_sessionManager = _sessionManager;
            m_driverControl = _driverControl;
            m_scheduler = _scheduler;
            m_errorReportingPolicy = _errorReportingPolicy;
            m_stateMachine = _stateMachine;

            // With no scheduler, no device events arrive; Dispose checks for this case too.
            if (m_scheduler != null)
            {
                m_scheduler.DeviceAdded += OnDeviceAdded;
                m_scheduler.DeviceRemoved += OnDeviceRemoved;
                m_scheduler.DeviceStateChanged += OnDeviceStateChanged;
            }
        }

        /// <summary>
        /// The stream is usable again: the migration is over.
        /// </summary>
        public void ResetStreamAction()
        {
            lock (m_lock)
            {
                m_errorReportingPolicy.Reset();
                m_stateMachine.SetState(EndpointMigrationState.Initial);
            }
        }

        public void MigrateHpalToLpal()
        {
            lock (m_lock)
            {
                // A suspended stream is not marked as migrated, so a later revert finds the flag
                // false and does not restart a stream that endpoint removal suspended.
                if (m_isMigratedToLpal || m_stateMachine.IsStreamSuspended())
                {
                    return;
                }

                AudioServiceLogger.Instance.LogInfoMessage("Migrating HPAL stream to LPAL.", ServiceLogComponentsMask.AudioService);
                m_isMigratedToLpal = true;
                m_reader.StopStream();
            }
        }

        public void RevertHpal2LpalMigration()
        {
            lock (m_lock)
            {
                if (!m_isMigratedToLpal)
                {
                    return;
                }

                AudioServiceLogger.Instance.LogInfoMessage("Reverting HPAL to LPAL migration.", ServiceLogComponentsMask.AudioService);
                m_isMigratedToLpal = false;
                // The reader is restarted without looking at the endpoint state, because
                // MigrateHpalToLpal only stops streams that were not suspended.
                m_reader.Start();
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                if (m_disposed)
                {
                    return;
                }

                if (m_scheduler != null)
                {
                    m_scheduler.DeviceAdded -= OnDeviceAdded;
                    m_scheduler.DeviceRemoved -= OnDeviceRemoved;
                    m_scheduler.DeviceStateChanged -= OnDeviceStateChanged;
                }

                // Dispose resets the error policy but leaves the state machine as it is.
                m_errorReportingPolicy.Reset();
                m_disposed = true;
            }
        }

        private void OnDeviceAdded(object _sender, DeviceEventArgs _e)
        {
            lock (m_lock)
            {
                // Non-capture devices are ignored.
                if (!m_driverControl.IsCaptureDevice(_e.DeviceId))
                {
                    return;
                }

                // The driver learns of every capture device, even when no stream is suspended.
                m_driverControl.AddDevice(_e.DeviceId);
                // Activation is tried only when the stream is suspended and the device is low
                // power capable. A failed activation leaves the stream suspended.
                if (m_stateMachine.IsStreamSuspended() && m_driverControl.IsLpCapableDevice(_e.DeviceId) && m_driverControl.ActivateDevice(_e.DeviceId))
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"WoV endpoint back: {_e.DeviceId}.", ServiceLogComponentsMask.AudioService);
                    m_stateMachine.SetState(EndpointMigrationState.StreamResumed);
                    m_control.ResetStreamAction();
                }
            }
        }

        private void OnDeviceRemoved(object _sender, DeviceEventArgs _e)
        {
            lock (m_lock)
            {
                int devicesLeft;
                // devicesLeft is read only when RemoveDevice returned true. Untracked or
                // non-capture devices change nothing.
                if (!m_driverControl.IsCaptureDevice(_e.DeviceId) || !m_driverControl.RemoveDevice(_e.DeviceId, out devicesLeft))
                {
                    return;
                }

                AudioServiceLogger.Instance.LogInfoMessage($"WoV endpoint gone: {_e.DeviceId}, {devicesLeft} WoV capable endpoints left.", ServiceLogComponentsMask.AudioService);
                // Any tracked removal suspends the stream. For example, with two WoV endpoints,
                // removing one leaves devicesLeft = 1, so the stream is suspended and the error is
                // set while WoV stays enabled. Removing the second gives 0 and disables the WoV
                // feature.
                m_stateMachine.SetState(EndpointMigrationState.StreamSuspended);
                m_errorReportingPolicy.SetError(eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION);
                if (devicesLeft == 0)
                {
                    m_control.DisableWOVfeature();
                }
            }
        }

        private void OnDeviceStateChanged(object _sender, DeviceStateChangedEventArgs _e)
        {
            // This handler takes no lock itself because each handler it calls takes m_lock. Any
            // state other than Active counts as a removal.
            if (_e.DeviceState == DeviceState.Active)
            {
                OnDeviceAdded(_sender, _e);
            }
            else
            {
                OnDeviceRemoved(_sender, _e);
            }
        }
    }
}
