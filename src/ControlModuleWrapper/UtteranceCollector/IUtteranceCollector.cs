/*
 * Contract for an utterance collector: begin an enrollment, then push audio buffers through Feed,
 * each call returning a status code.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public interface IUtteranceCollector
    {
        MultiChannelWovStatusCode StartUtteranceEnrollment();

        MultiChannelWovStatusCode Feed(ManagedMemoryRegion _dataBuffer);
    }
}
