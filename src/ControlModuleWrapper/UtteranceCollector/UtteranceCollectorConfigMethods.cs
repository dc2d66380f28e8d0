/*
 * P/Invoke declarations for the native utterance collector config in ControlModule.dll. Every
 * setter takes the config's safe handle, so the marshaller passes the underlying native handle and
 * keeps the SafeHandle from being released mid-call. Only Dispose takes a raw IntPtr, because it
 * is the release routine given to UtteranceCollectorConfigSafeHandle.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorConfigMethods
    {
        /// <summary>
        /// Returning the SafeHandle type makes the marshaller wrap the returned pointer in a new
        /// UtteranceCollectorConfigSafeHandle, built through its public parameterless constructor.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateUtteranceCollectorConfigInstance")]
        public static extern UtteranceCollectorConfigSafeHandle CreateInstance();

        [DllImport("ControlModule.dll", EntryPoint = "DisposeUtteranceCollectorConfigInstance")]
        public static extern void Dispose(IntPtr _configSafeHandle);

        [DllImport("ControlModule.dll", EntryPoint = "SetTimeoutInFrames")]
        public static extern void SetTimeoutInFrames(UtteranceCollectorConfigSafeHandle _handle, ushort _timeoutFrames);

        [DllImport("ControlModule.dll", EntryPoint = "SetChannelsCount")]
        public static extern void SetChannelsCount(UtteranceCollectorConfigSafeHandle _handle, byte _channelsCount);

        [DllImport("ControlModule.dll", EntryPoint = "SetLogLevel")]
        public static extern void SetLogLevel(UtteranceCollectorConfigSafeHandle _handle, ushort _logLevel);

        [DllImport("ControlModule.dll", EntryPoint = "SetLogComponentMask")]
        public static extern void SetLogComponentMask(UtteranceCollectorConfigSafeHandle _handle, ushort _componentMask);

        /// <summary>
        /// The model regions are declared as ManagedMemoryRegion, so the native side receives that
        /// type's marshalled layout.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetAcousticModel")]
        public static extern void SetAcousticModel(UtteranceCollectorConfigSafeHandle _handle, ManagedMemoryRegion _acousticModel);

        [DllImport("ControlModule.dll", EntryPoint = "SetKeyPhraseModel")]
        public static extern void SetKeyPhraseModel(UtteranceCollectorConfigSafeHandle _handle, ManagedMemoryRegion _keyPhraseModel);

        [DllImport("ControlModule.dll", EntryPoint = "SetKeyPhraseThreshold")]
        public static extern void SetKeyPhraseThreshold(UtteranceCollectorConfigSafeHandle _handle, float _keyPhraseThreshold);

        /// <summary>
        /// UtteranceCollectorConfig passes its int parameters straight through as Int32.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetStartpointCompensationFrames")]
        public static extern void SetStartpointCompensationFrames(UtteranceCollectorConfigSafeHandle _handle, Int32 _frameId);

        [DllImport("ControlModule.dll", EntryPoint = "SetEndpointCompensationFrames")]
        public static extern void SetEndpointCompensationFrames(UtteranceCollectorConfigSafeHandle _handle, Int32 _frameId);

        /// <summary>
        /// No MarshalAs is given, so the bool crosses as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetEnableVad")]
        public static extern void SetEnableVad(UtteranceCollectorConfigSafeHandle _handle, bool _vadState);
    }
}
