/*
 * Creates a streaming manager for one assistant from the names of its pp and raw shared memory
 * regions.
 */
using MiteRia.MultiPa;

namespace MiteRia.Controllers.PreProcessingControl
{
    public interface IStreamingManagerFactory
    {
        IStreamingManager Create(PersonalAssistant _assistant, string _ppSharedMemoryName, string _rawSharedMemoryName);
    }
}
