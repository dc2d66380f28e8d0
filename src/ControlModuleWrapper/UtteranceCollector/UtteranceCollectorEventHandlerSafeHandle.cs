/*
 * Safe handle for a native utterance collector event handler, released through
 * UtteranceCollectorEventHandlerMethods.Dispose.
 */
namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorEventHandlerSafeHandle : ControlModuleSafeHandle
    {
        public UtteranceCollectorEventHandlerSafeHandle()
            : base("Utterance Collector Event Handler", UtteranceCollectorEventHandlerMethods.Dispose) { }
    }
}
