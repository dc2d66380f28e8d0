namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Native speaker model configuration, released through DisposeWovSpeakerModelConfig.
    /// </summary>
    public class WovSpeakerModelConfigSafeHandle : ControlModuleSafeHandle
    {
        public WovSpeakerModelConfigSafeHandle() : base("Wov Speaker Model Config", WovSpeakerModelConfigMethods.Dispose)
        {
        }
    }
}
