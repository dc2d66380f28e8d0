/*
 * Holds one client's configuration, which starts with NOTIFY_INITIAL set. Registered thresholds
 * and masks are merged in and removed again on unregister, and copies are handed out so changes to
 * them do not reach the stored one.
 */
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.NoiseLevelDetector.Configuration;

namespace MiteRia.NoiseLevelDetector.ClientManager
{
    public  class NLDClientConfig : IDetectionConfig<NLDConfig>
    {
        private readonly NLDConfig m_config;

        public NLDClientConfig() 
        {
            m_config = new NLDConfig();
            m_config.SetNotificationMask(NLDNotificationMask.NOTIFY_INITIAL);
        }

        public NLDConfig GetConfig()
        {
            return new NLDConfig(m_config);
        }
     
        public void RegisterConfig(NLDConfig _config)
        {
            foreach (var threshold in _config.Thresholds)
            {
                m_config.AddThreshold(threshold);
            }
            m_config.SetNotificationMask(_config.NotificationMask);
        }

        public void UnregisterConfig(NLDConfig _config)
        {
            foreach (var threshold in _config.Thresholds)
            {
                m_config.RemoveThreshold(threshold);
            }
            // ClearNotificationMask puts the crossing bit back while any threshold is still
            // registered.
            m_config.ClearNotificationMask(_config.NotificationMask);
        }
    }
}
