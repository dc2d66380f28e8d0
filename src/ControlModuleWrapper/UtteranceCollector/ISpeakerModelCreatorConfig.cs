/*
 * Contract for the speaker model creator's native configuration: it exposes a safe handle, loads
 * UBM and cohort data from memory regions, and reports the internal data processing type.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public interface ISpeakerModelCreatorConfig
    {
        SpeakerModelCreatorConfigSafeHandle Handle { get; }

        void SetUbm(SpeakerModelCreatorConfigSafeHandle _handle, ManagedMemoryRegion _ubm);

        void SetCohort(SpeakerModelCreatorConfigSafeHandle _handle, ManagedMemoryRegion _cohort);

        MultiChannelWoVSidInternalDataProcessingType InternalDataProcessing(SpeakerModelCreatorConfigSafeHandle _handle);
    }
}
