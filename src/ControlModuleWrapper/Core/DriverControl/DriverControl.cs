/*
 * Wraps a native control instance from WovControlMethods, held as a handle that the constructor
 * creates and Dispose releases, and passes that handle with every call. Each call takes one of
 * three error paths. It goes through ControlModuleException.CatchDllException, through
 * DefaultExceptionHandler followed by a rethrow, or through DefaultExceptionHandler with the error
 * swallowed, as in GetMicArray and LoadKsPipeline. The class keeps no state beyond the handle and
 * a disposed flag, so the order of the Ks calls is left to callers and the native side.
 */
namespace MiteRia.ControlModuleWrapper.Core.DriverControl
{
    using System;
    using System.Diagnostics;
    using DataTypes;
    using WovControl;

    public sealed class DriverControl : IDriverControl
    {
        public const int MaxMicrophoneCount = 8;

        private bool m_disposed;
        /// <summary>
        /// Created once in the constructor and not reassigned anywhere in this class; every method
        /// passes it to its native call.
        /// </summary>
        private IntelWovSafeHandle m_driverControlHandle;


        public DriverControl()
        {
            // Creating the native instance here means the object is ready for calls as soon as it
            // is constructed, and it owns the handle until Dispose.
            m_driverControlHandle =
                ControlModuleException.CatchDllException(() => WovControlMethods.CreateInstance(), null);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls release the handle only once.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                m_driverControlHandle.Dispose();
                m_disposed = true;
            }
        }


        public bool InitializeKsControl()
        {
            return ControlModuleException.CatchDllException(() => WovControlMethods.InitializeKsControl(m_driverControlHandle), null);
        }

        public void UnloadKsControl()
        {
            ControlModuleException.CatchDllException(() => WovControlMethods.UnloadKsControl(m_driverControlHandle), null);
        }

        public bool GetKsStatus(out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled,
            out uint _micChannelsCount, out uint _referenceChannelsCount,
            out uint _ksMicCoordArrayLen, out ushort _bitDepth, out ushort _containerSize, out EndpointDeviceData _defaultDevice, string _queriedDevice)
        {
            try
            {
                // The out values come straight from the native call. Any exception goes to
                // DefaultExceptionHandler and is then rethrown with its original stack trace, so
                // callers still see it.
                return WovControlMethods.GetKsStatus(m_driverControlHandle, out _areWovNotificationsEnabled, out _isPreprocessingEnabled, out _micChannelsCount, out _referenceChannelsCount, out _ksMicCoordArrayLen, out _bitDepth, out _containerSize, out _defaultDevice, _queriedDevice);
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
                throw;
            }
        }

        public bool GetMicArray(ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            try
            {
                return WovControlMethods.GetMicArray(m_driverControlHandle, ref _micArrayGeometry);
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
                // Unlike GetKsStatus, a failure here comes back as false rather than being
                // rethrown, so a thrown error and a false native result look the same to the
                // caller.
                return false;
            }
        }

        public void LoadKsPipeline(StreamConfiguration _streamConfiguration)
        {
            try
            {
                // Only the stream format fields and the speech mode come from the configuration;
                // the false, the 0 and the discarded out value are fixed here. Exceptions are
                // handled and swallowed, so the caller gets no sign of failure.
                WovControlMethods.LoadKsPipeline(m_driverControlHandle, _streamConfiguration.StreamInfo.ChannelsCount, _streamConfiguration.StreamInfo.RefChannelsCount, _streamConfiguration.StreamInfo.BitDepth, _streamConfiguration.StreamInfo.ContainerSize, _streamConfiguration.SpeechMode, false, 0, out _);
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
            }
        }

        public void CreateKsStream()
        {
            ControlModuleException.CatchDllException(
                () => WovControlMethods.CreateKsStream(m_driverControlHandle,
                    (uint) Process.GetCurrentProcess().Id), null);
        }

        /// <summary>
        /// StartKsStream and RunKsStream map to the separate native calls StartStream and
        /// RunStream, and neither method checks whether the other has been called.
        /// </summary>
        public void StartKsStream()
        {
            ControlModuleException.CatchDllException(() => WovControlMethods.StartStream(m_driverControlHandle), null);
        }

        public void RunKsStream()
        {
            ControlModuleException.CatchDllException(() => WovControlMethods.RunStream(m_driverControlHandle), null);
        }

        public void StopKsStream()
        {
            ControlModuleException.CatchDllException(() => WovControlMethods.StopKsStream(m_driverControlHandle), null);
        }

        public void GetSpeechDeviceId(ref string _speechPinId)
        {
            try
            {
                WovControlMethods.GetSpeechDeviceId(m_driverControlHandle, ref _speechPinId);
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
                throw;
            }
        }

        public void UnregisterKsEventHandle()
        {
            ControlModuleException.CatchDllException(
                () => WovControlMethods.UnregisterKsEventHandle(m_driverControlHandle), null);
        }

        public bool ActivateDevice(string _deviceId)
        {
            return
                ControlModuleException.CatchDllException(
                    () => WovControlMethods.ActivateDevice(m_driverControlHandle, _deviceId), null);
        }

        public bool RemoveDevice(string _deviceId, out int _devicesLeft)
        {
            try
            {
                // _devicesLeft is set by the native call. When an exception occurs it is rethrown,
                // so no count reaches the caller.
                return WovControlMethods.RemoveDevice(m_driverControlHandle, _deviceId, out _devicesLeft);
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
                throw;
            }
        }

        public void AddDevice(string _deviceId)
        {
            ControlModuleException.CatchDllException(() => WovControlMethods.AddDevice(m_driverControlHandle, _deviceId),
                null);
        }

        public bool IsCaptureDevice(string _deviceId)
        {
            return
                ControlModuleException.CatchDllException(
                    () => WovControlMethods.IsCaptureDevice(m_driverControlHandle, _deviceId), null);
        }

        public bool IsLpCapableDevice(string _deviceId)
        {
            return
                ControlModuleException.CatchDllException(
                    () => WovControlMethods.IsLpCapableDevice(m_driverControlHandle, _deviceId), null);
        }

        public string GetFirstLpCapableArrayEndpointId()
        {
            try
            {
                var endpointId = string.Empty;
                // The returned id is whatever the native call writes into the ref string; the
                // false argument is the same on every call.
                WovControlMethods.GetFirstLpCapableArrayEndpointId(m_driverControlHandle, false, ref endpointId);
                return endpointId;
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
                throw;
            }
        }

        public void GetActiveEndpointId(ref string _endpointId)
        {
            try
            {
                // The endpoint id is written back through the caller's ref string, and failures
                // are rethrown after DefaultExceptionHandler.
                WovControlMethods.GetActiveEndpointId(m_driverControlHandle, ref _endpointId);
            }
            catch (Exception exception)
            {
                ControlModuleException.DefaultExceptionHandler(exception);
                throw;
            }
        }
    }
}
