/*
 * Contract for collecting utterance buffers one at a time and then training a speaker model into
 * an output memory region.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public interface ISpeakerModelCreator
    {
        MultiChannelWovStatusCode AddUtteranceData(ManagedMemoryRegion _utteranceData);

        MultiChannelWovStatusCode TrainModel(ManagedMemoryRegion _output);
    }
}
