/*
 * Declares the managed contract for a native WoV controller: enable and support state, API mode,
 * KS control and stream setup, capture device tracking, and duplication of client event handles.
 * Most members correspond to imports in WovControlMethods, but some use managed types, such as
 * WaitHandle and EventWaitHandle, where those imports return raw IntPtr values.
 */
using System.Threading;
using System.Runtime.CompilerServices;
using MiteRia.DataTypes;
using MiteRia.ControlModuleWrapper.Ioctl;

namespace MiteRia.ControlModuleWrapper.WovControl
{
    public interface IIntelWovControl
    {
        bool IsWovEnabled();
        bool IsWovSupported();
        void SetWovMasterEnable(bool _wovMasterEnable, bool _isPersistent);
        IIntelIOCTLControl GetIoctlControl();
        uint GetMaxWupConfigSize(ConfigurationStage _stage);
        Calrino_WOV_API_Mode GetWovAPIMode();
        void SetWovAPIMode(Calrino_WOV_API_Mode _apiMode);

        bool InitializeKsControl();
        void UnloadKsControl();

        WaitHandle WovConfigWaitHandle();

        /// <summary>
        /// Reports the same channel counts, coordinate length, bit depth and container size that
        /// LoadKsPipeline takes, so a successful status query can feed a pipeline load;
        /// _queriedDevice is the only input.
        /// </summary>
        bool GetKsStatus(out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled, out uint _micChannelsCount, out uint _referenceChannelsCount, out uint _ksMicCoordArrayLen, out ushort _bitDepth, out ushort _containerSize, out EndpointDeviceData _defaultDevice, string _queriedDevice);
        bool GetMicArray(ref INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _geometry);
        void LoadKsPipeline(uint _micChannelsCount, uint _referenceChannelsCount, ushort _bitDepth, ushort _containerSize, eIntcSpeechMode _mode, bool _preprocessed, uint _ksMicCoordArrayLen, out bool _usesPpDll);

        void CreateKsStream(uint _pid);
        void StartStream();
        void RunStream();

        void StopKsStream();
        void GetSpeechDeviceId(ref string _speechPinId);

        void UnloadPpClient();
        void UnregisterKsEventHandle();

        bool ActivateDevice(string _deviceId);
        /// <summary>
        /// _devicesLeft comes back alongside the bool result, so callers can react to the remaining
        /// count without a second query.
        /// </summary>
        bool RemoveDevice(string _deviceId, out int _devicesLeft);
        void AddDevice(string _deviceId);
        bool IsCaptureDevice(string _deviceId);
        bool IsLpCapableDevice(string _deviceId);
        /// <summary>
        /// The ref string goes in with the caller's value and comes back holding whatever the
        /// implementation writes.
        /// </summary>
        void GetFirstLpCapableArrayEndpointId(bool _ppCapable, ref string _endpointId);
        void GetActiveEndpointId(ref string _endpointId);

        void SetHpalConfiguration(HpalConfiguration _configuration);

        /// <summary>
        /// Duplicates a client process's event handle into this process, so a detection can
        /// signal it; null when the handle cannot be duplicated.
        /// </summary>
        EventWaitHandle DuplicateHandle(uint _callerPid, System.IntPtr _wupEvent);
    }
}
