/*
 * Before the stream is created, on devices that are not low-power capable, reads the onset buffer
 * size, loopback alignment offset and debug dump setting from the registry controller. It hands
 * all three to the WOV control in one HpalConfiguration.
 */
using System;
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.DataTypes;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class HpalClientConfigurator : HpalStreamConfigurator
    {
        private IIntelWovControl m_control;

        private IAudioRegistryController m_registryController;

        public HpalClientConfigurator(IIntelWovControl _control, IAudioRegistryController _registryController) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.PreStreamCreation)
        {
            this.m_control = _control;
            this.m_registryController = _registryController;
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            // The registry's onset buffer size is cast to uint on the way into the configuration.
            HpalConfiguration _configuration = new HpalConfiguration
            {
                OnsetBufferSize = (uint)this.m_registryController.GetOverrideOnsetBufferSize(),
                LoopbackAlignmentOffset = this.m_registryController.GetHpalAlignmentOffset(),
                DebugDumpConfiguration = this.m_registryController.GetHpalFilesDumpValue()
            };
            this.m_control.SetHpalConfiguration(_configuration);
            // A call that does not throw always counts as configured, so the step does not run
            // again until Reset.
            return true;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Wraps and rethrows, so a failure here propagates out of Configure instead of being
            // logged, and the configured flag is not updated.
            throw new Exception(string.Format("Failed to set hpal configuration:\n{0}", _ex));
        }
    }
}
