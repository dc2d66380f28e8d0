/*
 * P/Invoke declarations for the native speaker model creator config in ControlModule.dll; all
 * calls except Dispose take the safe handle, so the marshaller keeps it alive for the duration of
 * each call.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    class SpeakerModelCreatorConfigMethods
    {
        // Factory
        [DllImport("ControlModule.dll", EntryPoint = "CreateSpeakerModelCreatorConfigInstance")]
        public static extern SpeakerModelCreatorConfigSafeHandle CreateInstance();

        /// <summary>
        /// Takes a raw IntPtr rather than the safe handle because it serves as the release routine
        /// that SpeakerModelCreatorConfigSafeHandle passes to its base class.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeSpeakerModelCreatorConfigInstance")]
        public static extern void Dispose(IntPtr _handle);

        [DllImport("ControlModule.dll", EntryPoint = "SidSetUbm")]
        public static extern void SetUbm(SpeakerModelCreatorConfigSafeHandle _handle, MemoryRegion _ubm);

        [DllImport("ControlModule.dll", EntryPoint = "SidSetCohort")]
        public static extern void SetCohort(SpeakerModelCreatorConfigSafeHandle _handle, MemoryRegion _cohort);

        [DllImport("ControlModule.dll", EntryPoint = "InternalDataProcessing")]
        public static extern MultiChannelWoVSidInternalDataProcessingType InternalDataProcessing(SpeakerModelCreatorConfigSafeHandle _handle);
    }
}
