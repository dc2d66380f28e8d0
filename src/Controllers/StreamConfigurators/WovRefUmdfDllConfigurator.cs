/*
 * Sends the reference WOV configuration through the farfield client on devices that are not
 * low-power capable.
 */
using System;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class WovRefUmdfDllConfigurator : WovRefDetectionVerificationConfigurator
    {
        private IFarfieldClient m_farfieldClient;

        public WovRefUmdfDllConfigurator(IControl _control, IFarfieldClient _farfieldClient, IAudioRegistryController _registryController) : base(_control, _registryController)
        {
            this.m_farfieldClient = _farfieldClient;
        }

        public override bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            return base.IsRequired(_deviceConfiguration, _mode, _phase) && !_deviceConfiguration.DeviceInfo.IsLpCapable;
        }

        protected override void ConfigureWov(byte[] _data)
        {
            ulong num = this.m_farfieldClient.UpdateReferenceWovConfiguration(_data);
            // Any nonzero status counts as failure. The exception carries the status in hex and is
            // logged by the base ExceptionHandler.
            if (num != 0UL)
            {
                throw new Exception(string.Format("UpdateWovRefConfiguration returned status: 0x{0:X}", num));
            }
        }
    }
}
