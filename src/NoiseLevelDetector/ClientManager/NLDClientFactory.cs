/*
 * Creates each client with its own fresh configuration, which starts with NOTIFY_INITIAL set.
 */
using MiteRia.NoiseLevelDetector;
using MiteRia.NoiseLevelDetector.ClientManager;
using MiteRia.NoiseLevelDetector.Configuration;

namespace MiteRia.NoiseLevelDetector.ClientManager
{
    public class NLDClientFactory : INLDClientFactory
    {
        public INLDClient CreateClient(ulong _clientKey)
        {
            return new NLDClient(_clientKey, new NLDClientConfig());
        }
    }
}
