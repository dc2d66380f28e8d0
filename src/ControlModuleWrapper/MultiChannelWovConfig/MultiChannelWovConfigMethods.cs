/*
 * Declares the P/Invoke entry points in ControlModule.dll that MultiChannelWovConfig uses to
 * create, fill, read and dispose a native multichannel configuration. Every call except Dispose
 * takes the instance as a MultiChannelWovConfigSafeHandle, which the marshaler passes as its
 * underlying pointer. Dispose takes a raw IntPtr so the safe handle's release path can call it.
 * Model blobs cross as MemoryRegion values, passed by value to the setters and filled through out
 * parameters by the getters. No calling convention or CharSet is given, so the platform defaults
 * apply.
 */
using MiteRia.DataTypes;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Holds only static externs and no instance state. The bool in SetVadState and the bool
    /// returned by EnableVad use default marshaling as a 4-byte Win32 BOOL, so the native
    /// signatures must match that size. Returning a SafeHandle type from CreateInstance lets the
    /// marshaler wrap the native pointer as soon as the call returns. Detection config counts and
    /// ids are byte-sized, so values above 255 cannot be expressed through these signatures.
    /// </summary>
    public class MultiChannelWovConfigMethods
    {
        /// <summary>
        /// Native instance creator
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateMultiChannelWovConfigInstance")]
        public static extern MultiChannelWovConfigSafeHandle CreateInstance();

        /// <summary>
        /// Native instance destructor
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeMultiChannelWovConfig")]
        public static extern void Dispose([In] IntPtr _handle);

        /// <summary>
        /// Sets channels count
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetChannelsCount")]
        public static extern void SetChannelsCount([In] MultiChannelWovConfigSafeHandle _handle,
                                                   [In] byte _channelsCount);

        /// <summary>
        /// Sets log level
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetLogLevel")]
        public static extern void SetLogLevel([In] MultiChannelWovConfigSafeHandle _handle, [In] UInt16 _logLevel);

        /// <summary>
        /// Sets log component mask
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetLogComponentMask")]
        public static extern void SetLogComponentMask([In] MultiChannelWovConfigSafeHandle _handle, [In] UInt16 _componentMask);

        /// <summary>
        /// Enables VAD feature
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetVadState")]
        public static extern void SetVadState([In] MultiChannelWovConfigSafeHandle _handle, [In] bool _vadState);

        /// <summary>
        /// Sets acoustic model
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetAcousticModel")]
        public static extern void SetAcousticModel([In] MultiChannelWovConfigSafeHandle _handle, [In] MemoryRegion _acousticModel);

        /// <summary>
        /// Sets UBM
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetUbm")]
        public static extern void SetUbm([In] MultiChannelWovConfigSafeHandle _handle, [In] MemoryRegion _ubm);

        /// <summary>
        /// Sets detection configuration
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetDetectionConfig")]
        public static extern void SetDetectionConfig([In] MultiChannelWovConfigSafeHandle _handle,
                                                     [In] WovDetectionConfigSafeHandle _detectionConfig);

        /// <summary>
        /// Gets channels count
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetChannelsCount")]
        public static extern byte GetChannelsCount([In] MultiChannelWovConfigSafeHandle _handle);

        /// <summary>
        /// Gets log level
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetLogLevel")]
        public static extern UInt16 GetLogLevel([In] MultiChannelWovConfigSafeHandle _handle);

        /// <summary>
        /// Gets log component mask
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetLogComponentMask")]
        public static extern UInt16 GetLogComponentMask([In] MultiChannelWovConfigSafeHandle _handle);

        /// <summary>
        /// Gets VAD state
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "EnableVad")]
        public static extern bool EnableVad([In] MultiChannelWovConfigSafeHandle _handle);

        /// <summary>
        /// Gets acoustic model
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetAcousticModel")]
        public static extern void GetAcousticModel([In] MultiChannelWovConfigSafeHandle _handle, [Out] out MemoryRegion _model);

        /// <summary>
        /// Gets UBM data
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetUbm")]
        public static extern void GetUbm([In] MultiChannelWovConfigSafeHandle _handle, [Out] out MemoryRegion _ubm);

        /// <summary>
        /// Gets detection configurations count
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetDetectionConfigCount")]
        public static extern byte GetDetectionConfigCount([In] MultiChannelWovConfigSafeHandle _handle);

        /// <summary>
        /// Gets detection configuration
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetDetectionConfig")]
        public static extern MultiChannelWovStatusCode GetDetectionConfig([In] MultiChannelWovConfigSafeHandle _handle,
                                                                              [In] byte _detectionConfigId,
                                                                              [Out] out WovDetectionConfigSafeHandle _detectionConfig);
    }
}
