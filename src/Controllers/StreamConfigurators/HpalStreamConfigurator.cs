/*
 * Base for configurators that apply only to devices without low-power capability. It adds that
 * test on top of the mode, phase and already-configured checks of StreamConfigurator.
 */
using MiteRia.DataTypes;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class HpalStreamConfigurator : StreamConfigurator
    {
        public HpalStreamConfigurator(eIntcSpeechMode _mode, ConfigurationPhase _phase) : base(_mode, _phase)
        {
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            return base.IsRequired(_deviceConfiguration, _mode, _phase) && !_deviceConfiguration.DeviceInfo.IsLpCapable;
        }
    }
}
