/*
 * Contract for the central WoV controller. It initializes, holds the WoV configuration and startup
 * data, manages a KS stream (create, run, stop, reset), reports KS status and microphone geometry,
 * and enables or disables WoV. It also gives access to the collaborators the rest of the service
 * uses: driver controller, registry controller, IOCTL control, session manager, configuration
 * serializer, PP DLL clients and the microphone access verifier. This lets other components reach
 * all of them through one object. API mode, WoV mode and 24-bit support are exposed as getters or
 * setters.
 */
using System;
using System.Threading;
using MiteRia.DataTypes;
using MiteRia.Proxy;
using MiteRia.EndpointTracking;
using MiteRia.MultiPa;
using MiteRia.MultiPa.WovSessions;
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers
{
    public interface IControl
    {
        bool Init();

        void UpdateWovConfiguration(IWovConfiguration _config);

        void DisableWOVfeature();

        void ResetStreamAction();

        MiteRia.DataTypes.WovStartupConfiguration WovStartupData { get; }

        bool InitializeKsControl();

        bool IsScriptTrusted { get; }

        bool IsKsControlActive { get; }

        bool IsReaderThreadAlive();

        void BeginWovConfiguration(bool _isEnabled, bool _callScripOnWup);

        /// <summary>
        /// Fills a KsStatus object, with _deviceId defaulting to null. The overload below returns
        /// the same status as separate out values.
        /// </summary>
        bool GetKsStatus(
          MiteRia.DataTypes.KsStatus _ksStatus,
          String _deviceId = null);

        bool GetKsStatus(
            out bool _areWovNotificationsEnabled,
            out bool _isPreprocessingEnabled,
            out uint _micChannelsCount,
            out uint _referenceChannelsCount,
            out uint _ksMicCoordArrayLen,
            out ushort _bitDepth,
            out ushort _containerSize,
            out EndpointDeviceData _endpointInfo,
            String _deviceId = null);

        bool GetMicArray(ref INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _micArrayGeometry);

        /// <summary>
        /// The caller passes the requested mode and whether the stream is preprocessed. The out
        /// value _usesPpDll reports whether a PP DLL is used.
        /// </summary>
        void CreateKsStream
        (
          uint _pid,
          MiteRia.DataTypes.KsStatus _ksStatus,
          MiteRia.DataTypes.eIntcSpeechMode _mode,
          bool _preprocessed,
          out bool _usesPpDll
        );

        void RunStream();

        void StopKsStream();

        /// <summary>
        /// Returns a WaitHandle, so callers can wait on WoV configuration instead of polling.
        /// </summary>
        WaitHandle GetWovConfigWaitHandle();

        bool IsWovArmed { get; }

        /// <summary>
        /// Unlike IsWOVSupported, this reports a setup error code and returns the enabled state
        /// through an out bool.
        /// </summary>
        CalrinoAudioTypes.eWoVSetupErrorCodes IsWOVEnabled(out bool _isWOVEnabled);

        bool IsWOVSupported();

        void SetWovAPIMode( MiteRia.DataTypes.Calrino_WOV_API_Mode _apiMode);

        MiteRia.DataTypes.Calrino_WOV_API_Mode GetWovAPIMode();

        void SetModelsPath(string modelsPath);
        IIntelWovControl GetDriverController();
        IWovConfiguration GetWovConfiguration();
        IAudioRegistryController GetRegistryController();
        IMicrophoneAccessVerifier GetMicrophoneAccessVerifier();
        IPpDllClient GetPpDllClient(PersonalAssistant _assistant);
        byte[] GetPpDllClientConfig(PersonalAssistant _assistant, int _channelsCount);
        bool GetFarfieldEnabled();
        void ReadStatistics();

        IWovSessionManager GetWovSessionManager();
        MiteRia.ControlModuleWrapper.MultiChannelWovConfig.IMultiChannelWovConfigSerializer GetMultiChannelWovConfigSerializer();
        void HandleHwkwsLanguagePriority();
        MultiPaSetupErrorCodes SubscribeAssistantForOldApi();
        MiteRia.ControlModuleWrapper.Ioctl.IIntelIOCTLControl GetIoctlControl();
        /// <summary>
        /// The wake-on-voice mode the service runs in (settings), which decides the proxies that
        /// serve clients.
        /// </summary>
        WovMode GetWovMode();
        /// <summary>
        /// Whether the client API in use takes 24-bit audio.
        /// </summary>
        void Set24bitSupport(bool _isSupported);
    }

}
