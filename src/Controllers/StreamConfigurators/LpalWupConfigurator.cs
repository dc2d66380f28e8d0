/*
 * Fixes the wake-up phrase configurator to the low-power stage and the PARAM_WUP_CONFIG_DATA IOCTL
 * parameter, and marks it mandatory. A missing blob or a failed send therefore throws instead of
 * only being logged.
 */
using System;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.MultiPa;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class LpalWupConfigurator : WupConfigurator
    {
        public LpalWupConfigurator(Func<IWovConfiguration> _wovConfiguration, IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl) : base(_wovConfiguration, _registryController, _ioctlControl, IOCTL_WOV_PARAMETER.PARAM_WUP_CONFIG_DATA, ConfigurationStage.LowPower, true)
        {
        }
    }
}
