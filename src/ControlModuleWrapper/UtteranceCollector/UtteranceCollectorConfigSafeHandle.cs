/*
 * Safe handle for a native utterance collector config, released through
 * UtteranceCollectorConfigMethods.Dispose.
 */
namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorConfigSafeHandle : ControlModuleSafeHandle
    {
        public UtteranceCollectorConfigSafeHandle() : base("Utterance Collector Config", UtteranceCollectorConfigMethods.Dispose) { }
    }
}
