/*
 * Sends the reference WOV configuration to the firmware on low-power-capable devices, as the
 * FEATURE_WOV big parameter with index 13 over IOCTL.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class WovRefSecondStageConfigurator : WovRefDetectionVerificationConfigurator
    {
        private IIntelIOCTLControl m_ioctlControl;

        public WovRefSecondStageConfigurator(IControl _control, IIntelIOCTLControl _ioctlControl, IAudioRegistryController _registryController) : base(_control, _registryController)
        {
            this.m_ioctlControl = _ioctlControl;
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phrase)
        {
            // Runs only on low-power-capable devices; WovRefUmdfDllConfigurator covers the
            // opposite case.
            return base.IsRequired(_deviceConfiguration, _mode, _phrase) && _deviceConfiguration.DeviceInfo.IsLpCapable;
        }

        protected override void ConfigureWov(byte[] _data)
        {
            this.m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_WOV, 13U, _data);
        }
    }
}
