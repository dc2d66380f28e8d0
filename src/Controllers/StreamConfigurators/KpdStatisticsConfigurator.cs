/*
 * Before the stream is created, on low-power-capable devices, turns on kpd statistics in the WOV
 * feature when the registry enables it. It reads WOV tiny parameter 11 over IOCTL and writes 1 to
 * it only if it is still 0.
 */
using System;
using System.Diagnostics;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class KpdStatisticsConfigurator : LpalStreamConfigurator
    {
        private IAudioRegistryController m_registryController;

        private IIntelIOCTLControl m_ioctlControl;

        public KpdStatisticsConfigurator(IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.PreStreamCreation)
        {
            this.m_registryController = _registryController;
            this.m_ioctlControl = _ioctlControl;
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            bool result;
            if (this.m_registryController.GetKpdStatisticsEnable())
            {
                uint num = 0U;
                this.m_ioctlControl.GetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, 11U, ref num);
                // Writes only when the current value is 0. A nonzero value is left alone and the
                // method falls through to return false.
                if (num == 0U)
                {
                    AudioServiceLogger.Instance.LogMessage("Enabling kpd stats.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    this.m_ioctlControl.SetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, 11U, 1U, false);
                    result = true;
                    return result;
                }
            }
            // The result is false both when the registry disables the feature and when the
            // parameter was already set. In either case the configurator stays unconfigured, and
            // the check repeats on the next pre-stream-creation pass.
            result = false;
            return result;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Failures are logged, not rethrown.
            AudioServiceLogger.Instance.LogMessage(string.Format("Failed to enable kpd stats:\n{0}", _ex), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
        }
    }
}
