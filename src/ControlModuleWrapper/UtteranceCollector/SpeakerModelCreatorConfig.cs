/*
 * Creates a native speaker model creator config on construction and keeps its safe handle in
 * Handle, which SpeakerModelCreator later reads. SetUbm and SetCohort hand a region's Memory to
 * the native side, and InternalDataProcessing queries it. Every native call targets this object's
 * own Handle and goes through ControlModuleException.CatchDllException.
 */
using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class SpeakerModelCreatorConfig : ISpeakerModelCreatorConfig
    {
        public SpeakerModelCreatorConfigSafeHandle Handle { get; }

        public SpeakerModelCreatorConfig()
        {
            Handle = ControlModuleException.CatchDllException(() => SpeakerModelCreatorConfigMethods.CreateInstance());
        }

        public MultiChannelWoVSidInternalDataProcessingType InternalDataProcessing(SpeakerModelCreatorConfigSafeHandle _handle)
        {
            return ControlModuleException.CatchDllException(() => 
                SpeakerModelCreatorConfigMethods.InternalDataProcessing(Handle));
        }

        public void SetCohort(SpeakerModelCreatorConfigSafeHandle _handle, ManagedMemoryRegion _cohort)
        {
            ControlModuleException.CatchDllException(() => 
                SpeakerModelCreatorConfigMethods.SetCohort(Handle, _cohort.Memory));
        }

        public void SetUbm(SpeakerModelCreatorConfigSafeHandle _handle, ManagedMemoryRegion _ubm)
        {
            ControlModuleException.CatchDllException(() =>
                SpeakerModelCreatorConfigMethods.SetUbm(Handle, _ubm.Memory));
        }
    }
}
