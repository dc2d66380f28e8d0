using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Multichannel WOV configuration serializer function definitions
    /// </summary>
    public class MultiChannelWovConfigSerializerMethods
    {
        /// <summary>
        /// Creates a serializer instance
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateSerializerInstance")]
        public static extern MultiChannelWovConfigSerializerSafeHandle CreateInstance([MarshalAs(UnmanagedType.LPWStr)] string _multiChannelCfgDllPath);

        /// <summary>
        /// Destroys the serializer instance
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeSerializer")]
        public static extern void Dispose([In] IntPtr _serializerHandle);

        /// <summary>
        /// Serializes the configuration to the raw data format
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SerializeCfg")]
        public static extern MultiChannelWovStatusCode Serialize([In] MultiChannelWovConfigSerializerSafeHandle _serializerHandle, [In] MultiChannelWovConfigSafeHandle _configHandle, 
                                                                 [In] [Out] ref IntPtr _serializedData, [In] [Out] ref uint _dataSize);

        /// <summary>
        /// Deserializes the configuration from the raw data format
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DeserializeCfg")]
        public static extern MultiChannelWovStatusCode Deserialize([In] MultiChannelWovConfigSerializerSafeHandle _serializerHandle, out MultiChannelWovConfigSafeHandle _configHandle, 
                                                                 [In] IntPtr _intputdData, [In] uint _dataSize);
    }
}
