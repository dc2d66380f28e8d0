/*
 * Base for configurators that apply only to low-power-capable devices. It adds that test after the
 * mode, phase and already-configured checks of StreamConfigurator.
 */
using MiteRia.DataTypes;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class LpalStreamConfigurator : StreamConfigurator
    {
        public LpalStreamConfigurator(eIntcSpeechMode _mode, ConfigurationPhase _phase) : base(_mode, _phase)
        {
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            return base.IsRequired(_deviceConfiguration, _mode, _phase) && _deviceConfiguration.DeviceInfo.IsLpCapable;
        }
    }
}
