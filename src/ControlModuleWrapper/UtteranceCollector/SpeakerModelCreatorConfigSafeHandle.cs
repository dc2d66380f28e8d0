/*
 * Safe handle for a native speaker model creator config, released through
 * SpeakerModelCreatorConfigMethods.Dispose.
 */
namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class SpeakerModelCreatorConfigSafeHandle : ControlModuleSafeHandle
    {
        public SpeakerModelCreatorConfigSafeHandle() : base("Speaker Model Creator Config", SpeakerModelCreatorConfigMethods.Dispose) { }
    }
}
