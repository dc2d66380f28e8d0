/*
 * Extension that calls a configurator's Configure only when its IsRequired check passes for the
 * given device status, speech mode and configuration phase.
 */
namespace MiteRia.Controllers.StreamConfigurators
{
    public static class StreamConfiguratorExtension
    {
        public static void ConfigureIfRequired(this IStreamConfigurator _this, DataTypes.KsStatus _deviceConfiguration, DataTypes.eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            if( _this.IsRequired( _deviceConfiguration, _mode, _phase))
            {
                _this.Configure( _deviceConfiguration );
            }
        }
    }
}
