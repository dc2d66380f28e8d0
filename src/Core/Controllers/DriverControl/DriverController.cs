using System;
using System.Diagnostics;
using System.Threading;
using MiteRia.ControlModuleWrapper.Core.DriverControl;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.IoctlControl;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Core.Controllers.DriverControl
{
    #region Public Classes

    /// <summary>
    /// Wraps the driver control. Every driver call is serialized on m_syncCalls, so event threads
    /// and standby transitions never reach the driver at the same time.
    /// </summary>
    public sealed class DriverController : ICoreDriverController, IDriverController
    {
        #region Private Fields

        #region Control stuff

        /// <summary>
        /// This lock is reentrant on one thread: ActivateDevice calls InitializeKsControl and
        /// GetKsStatus while already holding it.
        /// </summary>
        private readonly object m_syncCalls;
        private readonly IDriverControl m_driverControl;
        private readonly IIoctlManager m_ioctlManager;
        private bool m_24bitSupport; // Indicates if 24bit support has been reported by the control.
        private bool m_disposed;

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns event for device added event synchronization.
        /// </summary>
        public AutoResetEvent DeviceAddedEvent { get; } = new AutoResetEvent(false);

        #endregion

        #region Constructor/Destructor

        public DriverController(IDriverControl _driverControl, IIoctlManager _ioctlManager)
        {
            m_syncCalls = new object();

            m_driverControl = _driverControl;
            m_ioctlManager = _ioctlManager;
        }

        /// <summary>
        /// Disposes DriverController instance.
        /// </summary>
        public void Dispose()
        {
            lock (m_syncCalls)
            {
                if (!m_disposed)
                {
                    m_driverControl.Dispose();
                    m_disposed = true;
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a value indicating if they Ks Control has been initialized.
        /// </summary>
        public bool IsKsControlActive { get; private set; }

        /// <summary>
        /// Initializes Ks control.
        /// </summary>
        public bool InitializeKsControl()
        {
            lock (m_syncCalls)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Initializing ks control.",
                    ServiceLogComponentsMask.AudioService);

                uint retryCount = 0;
                // Up to 40 attempts 250 ms apart, about 10 s, all while holding the lock. Once
                // active, later calls return true at once.
                while (!IsKsControlActive && retryCount++ < 40)
                {
                    if (!m_driverControl.InitializeKsControl())
                    {
                        AudioServiceLogger.Instance.LogWarningMessage(
                            "No audio endpoint supports Intel(R) Wake on Voice.", ServiceLogComponentsMask.AudioService);
                        Thread.Sleep(250);
                    }
                    else
                    {
                        IsKsControlActive = true;
                    }
                }

                AudioServiceLogger.Instance.LogWarningMessage($"Ks control initialized: {IsKsControlActive}.",
                    ServiceLogComponentsMask.AudioService);

                return IsKsControlActive;
            }
        }

        /// <summary>
        /// This method downs a CommandWrapper.GET_KS_STATUS command.
        /// </summary>
        /// <param name="_ksStatus">The KsStatus to retrieve.</param>
        /// <param name="_deviceId">The id of the device for which the Ks Status is requested.</param>
        /// <returns>True if the command was successful and Ks Status retrieved, false otherwise.</returns>
        /// <exception cref="Exception">An error occurred while executing the command.</exception>
        public bool GetKsStatus(KsStatus _ksStatus, string _deviceId = null)
        {
            var result = false;
            try
            {
                lock (m_syncCalls)
                {
                    // Without an initialized control, every status query fails without reaching
                    // the driver.
                    if (!IsKsControlActive)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(
                            "GetKsStatus call is not allowed, Ks control not initialized.",
                            ServiceLogComponentsMask.AudioService);
                        return false;
                    }

                    result = m_driverControl.GetKsStatus(out _ksStatus.AreNotificationsEnabled, out _ksStatus.IsPreprocessingEnabled,
                        out _ksStatus.ChannelsCount, out _ksStatus.RefChannelsCount, out _ksStatus.MicArrayLength, out _ksStatus.BitDepth,
                        out _ksStatus.ContainerSize, out _ksStatus.DeviceInfo, _deviceId);

                    // Unless 24-bit support was enabled through Set24bitSupport, callers always
                    // see a 16-bit depth and container, whatever the driver reported.
                    if (!m_24bitSupport)
                    {
                        _ksStatus.ContainerSize = 16; // Force 16bit
                        _ksStatus.BitDepth = 16; // Force 16bit
                    }
                }
            }
            catch (Exception exception)
            {
                AudioServiceLogger.Instance.LogMessage(
                    "An error occurred while trying to retrieve KS status.\n" + exception.Message,
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                // After logging, the exception is rethrown, and callers get no false result in its
                // place.
                throw;
            }

            return result;
        }

        /// <summary>
        /// Adds device to internal cache.
        /// </summary>
        /// <param name="_deviceId">Device id.</param>
        public void AddDevice(string _deviceId)
        {
            lock (m_syncCalls)
            {
                m_driverControl.AddDevice(_deviceId);
            }
        }

        /// <summary>
        /// Removed device from internal cache.
        /// </summary>
        /// <param name="_deviceId">Device id.</param>
        /// <param name="_devicesLeft">Devices still registered in internal cache.</param>
        /// <returns>True on success; false otherwise.</returns>
        public bool RemoveDevice(string _deviceId, out int _devicesLeft)
        {
            lock (m_syncCalls)
            {
                return m_driverControl.RemoveDevice(_deviceId, out _devicesLeft);
            }
        }

        /// <summary>
        /// Activates device in driver for WOV workload.
        /// </summary>
        /// <param name="_deviceId">Device id.</param>
        /// <returns>True on success; false otherwise.</returns>
        public bool ActivateDevice(string _deviceId)
        {
            lock (m_syncCalls)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Activating device: {_deviceId}",
                    ServiceLogComponentsMask.AudioService);

                var result = false;

                // If the driver refuses activation, the result stays false and the KS control is
                // left untouched.
                if (m_driverControl.ActivateDevice(_deviceId))
                {
                    // If there are no active driver instances
                    if (!IsKsControlActive)
                    {
                        // The result is overwritten just below when the control is active, so a
                        // failed initialization is the only way to get false here.
                        result = InitializeKsControl();
                    }

                    if (IsKsControlActive)
                    {
                        // The IOCTL variant depends on the newly active endpoint, so it must be
                        // chosen after every activation.
                        SwitchIoctlControl();
                        result = true;
                    }
                }

                AudioServiceLogger.Instance.LogInfoMessage($"{_deviceId} activated: {result}",
                    ServiceLogComponentsMask.AudioService);

                return result;
            }
        }

        /// <summary>
        /// Retrieves currently active endpoint id.
        /// </summary>
        /// <param name="_endpointId">Endpoint id.</param>
        public void GetActiveEndpointId(ref string _endpointId)
        {
            lock (m_syncCalls)
            {
                m_driverControl.GetActiveEndpointId(ref _endpointId);
            }
        }

        /// <summary>
        /// Checks if the device with the specified id is low power capable.
        /// </summary>
        /// <param name="_deviceId">Endpoint id.</param>
        /// <returns>True if it is low power capable; false othwerwise.</returns>
        public bool IsLpCapableDevice(string _deviceId)
        {
            lock (m_syncCalls)
            {
                return m_driverControl.IsLpCapableDevice(_deviceId);
            }
        }

        /// <summary>
        /// Checks if the device with the specified endpoint id is a capture device.
        /// </summary>
        /// <param name="_deviceId">Endpoint id.</param>
        /// <returns>True if it is a capture device; false othwerwise.</returns>
        public bool IsCaptureDevice(string _deviceId)
        {
            lock (m_syncCalls)
            {
                return m_driverControl.IsCaptureDevice(_deviceId);
            }
        }

        /// <summary>
        /// Gets the id of the first low power capable array (physical) endpoint in system.
        /// </summary>
        /// <returns>Endpoint id or empty string if there are no endpoints.</returns>
        public string GetFirstLpCapableArrayEndpointId()
        {
            lock (m_syncCalls)
            {
                return m_driverControl.GetFirstLpCapableArrayEndpointId();
            }
        }

        /// <summary>
        /// This method downs a CommandWrapper.GET_MIC_ARRAY_GEOMETRY command.
        /// </summary>
        /// <param name="_micArrayGeometry">The mic array geometry to retrieve.</param>
        /// <returns>True if the command was successful and mic array retrieved, false otherwise.</returns>
        /// <exception cref="Exception"/>
        public bool GetMicArray(ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            var result = false;
            try
            {
                lock (m_syncCalls)
                {
                    result = m_driverControl.GetMicArray(ref _micArrayGeometry);
                }
            }
            catch (Exception exception)
            {
                AudioServiceLogger.Instance.LogMessage(
                    "An error occurred while trying to retrieve KS mic array.\n" + exception.Message,
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Configures bit depth support.
        /// </summary>
        /// <param name="_support">If the value is true 24-bit bit depth support is enabled, otherwise disabled.</param>
        public void Set24bitSupport(bool _support)
        {
            lock (m_syncCalls)
            {
                // The log entry is only written when the flag actually changes.
                if (m_24bitSupport != _support)
                {
                    m_24bitSupport = _support;

                    AudioServiceLogger.Instance.LogInfoMessage(
                        $"Setting 24bit support flag to: {_support}", 
                        ServiceLogComponentsMask.AudioService);
                }
            }
        }

        #region Ks Stream stuff

        /// <summary>
        /// Loads the Ks pipeline module descriptor based on speech awareness mode and queries list of supported ks nodes.
        /// </summary>
        public void LoadKsPipeline(StreamConfiguration _streamConfiguration)
        {
            lock (m_syncCalls)
            {
                m_driverControl.LoadKsPipeline(_streamConfiguration);
            }
        }

        /// <summary>
        /// Creates KSSTREAM with the current Ks Pipeline configured in the driver.
        /// </summary>
        public void CreateKsStream()
        {
            lock (m_syncCalls)
            {
                m_driverControl.CreateKsStream();
            }
        }

        /// <summary>
        /// Starts KSSTREAM with the current Ks Pipeline configured in the driver.
        /// </summary>
        public void StartKsStream()
        {
            lock (m_syncCalls)
            {
                m_driverControl.StartKsStream();
            }
        }

        /// <summary>
        /// Runs KSSTREAM with the current Ks Pipeline configured in the driver.
        /// </summary>
        public void RunKsStream()
        {
            lock (m_syncCalls)
            {
                m_driverControl.RunKsStream();
            }
        }

        /// <summary>
        /// Stops KSSTREAM.
        /// <para>A KSM_RESET preceeds a KSSTATE_STOP command.</para>
        /// </summary>
        public void StopKsStream()
        {
            lock (m_syncCalls)
            {
                m_driverControl.StopKsStream();
            }
        }

        #endregion

        #region Ioctl stuff

        /// <summary>
        /// Return current active ioctl control.
        /// </summary>
        public IIntelIOCTLControl GetCurrentIoctlControl()
        {
            lock (m_syncCalls)
            {
                return m_ioctlManager.GetCurrentIoctlControl();
            }
        }

        #endregion

        #endregion

        #region Private Methods

        /// <summary>
        /// Activates IOCTL control based on last retrieved ks status low power capable state.
        /// </summary>
        private void SwitchIoctlControl()
        {
            var ksStatus = new KsStatus();

            // Runs under the lock held by ActivateDevice. If the status query fails, the previous
            // IOCTL control stays in place.
            if (GetKsStatus(ksStatus))
            {
                m_ioctlManager.SetCurrentIoctlControl(ksStatus.DeviceInfo.IsLpCapable
                    ? IoctlControlType.Oed
                    : IoctlControlType.Hpal);
            }
        }

        #endregion
    }

    #endregion
}
