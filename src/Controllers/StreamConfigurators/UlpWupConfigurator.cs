/*
 * Wake-up configurator for the ultra-low-power stage. It adds no behaviour of its own and only
 * fixes base-class arguments, so its configuration goes to the driver through the
 * PARAM_WUP_ULP_CONFIG_DATA WOV parameter.
 */
using System;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.MultiPa;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class UlpWupConfigurator : WupConfigurator
    {
        public UlpWupConfigurator( Func<IWovConfiguration> _wovConfiguration, IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl )
            : base( _wovConfiguration, _registryController, _ioctlControl, IOCTL_WOV_PARAMETER.PARAM_WUP_ULP_CONFIG_DATA, ConfigurationStage.UltraLowPower, false )
        {
        }
    }
}
