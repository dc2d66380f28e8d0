/*
 * NLD client manager keyed by ulong, with NLDConfig configurations and NLDClientReportEx reports,
 * that also takes Payload2 event notifications.
 */
namespace MiteRia.NoiseLevelDetector.ClientManager
{
    using MiteRia.Feature.ClientLayer.ClientManager;
    using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
    using MiteRia.NoiseLevelDetector.Configuration;
    
    public interface INLDClientManager : IClientManager<ulong, NLDConfig, NLDClientReportEx>, IDetectionEventHandler<Calrino_NLD_Event_Notification_Payload2>
    {
        void SimulateInitialReport();
    }
}
