using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Native functions of a speaker model configuration (ControlModule.dll).
    /// </summary>
    public static class WovSpeakerModelConfigMethods
    {
        [DllImport("ControlModule.dll", EntryPoint = "CreateWovSpeakerModelConfigInstance")]
        public static extern WovSpeakerModelConfigSafeHandle CreateInstance();

        [DllImport("ControlModule.dll", EntryPoint = "DisposeWovSpeakerModelConfig")]
        public static extern void Dispose([In] IntPtr _handle);

        [DllImport("ControlModule.dll", EntryPoint = "SetSpeakerModel")]
        public static extern void SetSpeakerModel([In] WovSpeakerModelConfigSafeHandle _handle, [In] MemoryRegion _speakerModel);

        [DllImport("ControlModule.dll", EntryPoint = "SetSpeakerId")]
        public static extern void SetSpeakerId([In] WovSpeakerModelConfigSafeHandle _handle, [In] byte _speakerId);

        [DllImport("ControlModule.dll", EntryPoint = "SetSpeakerThreshold")]
        public static extern void SetSpeakerThreshold([In] WovSpeakerModelConfigSafeHandle _handle, [In] float _threshold);

        [DllImport("ControlModule.dll", EntryPoint = "GetSpeakerId")]
        public static extern byte GetSpeakerId([In] WovSpeakerModelConfigSafeHandle _handle);

        [DllImport("ControlModule.dll", EntryPoint = "GetSpeakerThreshold")]
        public static extern float GetSpeakerThreshold([In] WovSpeakerModelConfigSafeHandle _handle);
    }
}
