/*
 * Creates an NLD client for the given ulong client key.
 */
namespace MiteRia.NoiseLevelDetector.ClientManager
{
    public interface INLDClientFactory
    {
        INLDClient CreateClient(ulong _clientKey);
    }
}
