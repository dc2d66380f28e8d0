/*
 * Wraps Ks control of the audio device. It keeps device records (activate, add, remove, and
 * capture and LP-capability checks) and answers status and microphone geometry queries. It also
 * runs the stream lifecycle: loading a pipeline, then creating, starting, running and stopping a
 * stream. It is disposable, and InitializeKsControl pairs with UnloadKsControl.
 */
using MiteRia.DataTypes;
using System;

namespace MiteRia.ControlModuleWrapper.Core.DriverControl
{
    public interface IDriverControl : IDisposable
    {
        bool InitializeKsControl();
        void UnloadKsControl();
        /// <summary>
        /// Returns each status value through an out parameter; the queried device ID is the last
        /// parameter.
        /// </summary>
        bool GetKsStatus(out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled, out uint _micChannelsCount, 
            out uint _referenceChannelsCount, out uint _ksMicCoordArrayLen, out ushort _bitDepth, out ushort _containerSize, 
            out EndpointDeviceData _defaultDevice, string _queriedDevice);
        /// <summary>
        /// Takes the geometry by ref, so the caller passes in the structure to be filled.
        /// </summary>
        bool GetMicArray(ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _geometry);

        void LoadKsPipeline(StreamConfiguration _streamConfiguration);

        void CreateKsStream();

        void StartKsStream();

        void RunKsStream();

        void StopKsStream();

        void GetSpeechDeviceId(ref string _speechPinId);

        void UnregisterKsEventHandle();

        bool ActivateDevice(string _deviceId);

        /// <summary>
        /// Reports through _devicesLeft how many devices remain after the removal.
        /// </summary>
        bool RemoveDevice(string _deviceId, out int _devicesLeft);
        void AddDevice(string _deviceId);

        bool IsCaptureDevice(string _deviceId);

        bool IsLpCapableDevice(string _deviceId);

        string GetFirstLpCapableArrayEndpointId();

        void GetActiveEndpointId(ref string _endpointId);

    }
}
