/*
 * Base for low-power wake-up phrase configurators. It pulls the DSP blob for its stage from the
 * current WOV configuration and sends it over IOCTL as a FEATURE_WOV big parameter, under the
 * parameter id chosen by the subclass. It runs after stream creation and on every WOV
 * configuration update. The mandatory flag decides whether failures throw or are only logged.
 */
using System;
using System.Diagnostics;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.DataTypes.FwHeaders;
using MiteRia.Logger;
using MiteRia.MultiPa;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class WupConfigurator : LpalStreamConfigurator
    {
        private Func<IWovConfiguration> m_wovConfiguration;

        private IIntelIOCTLControl m_ioctlControl;

        private IOCTL_WOV_PARAMETER m_ioctlConfigParameter;

        private IAudioRegistryController m_registryController;

        private bool m_mandatory;

        public ConfigurationStage Stage { get; }

        public WupConfigurator(Func<IWovConfiguration> _wovConfiguration, IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl, IOCTL_WOV_PARAMETER _ioctlConfigParameter, ConfigurationStage _stage, bool _mandatory) : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.WovConfigurationUpdate | ConfigurationPhase.PostStreamCreation)
        {
            this.m_wovConfiguration = _wovConfiguration;
            this.m_ioctlControl = _ioctlControl;
            this.m_ioctlConfigParameter = _ioctlConfigParameter;
            this.m_registryController = _registryController;
            this.Stage = _stage;
            this.m_mandatory = _mandatory;
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            // The as cast yields null both when the stage has no configuration and when that
            // configuration is not an IDspBlob. Both cases are reported as missing.
            IDspBlob dspBlob = this.m_wovConfiguration.Invoke().GetStageConfigurationObject(this.Stage) as IDspBlob;
            bool result;
            if (dspBlob == null)
            {
                // For a mandatory configurator this throws inside Configure's try.
                // ExceptionHandler then runs and throws again, wrapping this message in a second
                // one.
                this.ReportFailure(string.Format("Config data for {0} stage not available.", this.Stage));
                result = false;
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Now loading the wake up phrase configuration for {0} stage:\n {1}", this.Stage, dspBlob.ToString()), ServiceLogComponentsMask.WovConfiguration);
                this.m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_WOV, (uint)this.m_ioctlConfigParameter, dspBlob.Blob);
                // Reached only after the blob was sent, so the step is marked configured.
                result = true;
            }
            return result;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Routes through ReportFailure, so a mandatory configurator rethrows and an optional
            // one only logs.
            this.ReportFailure(string.Format("Unable to set {0} configuration.\n{1}", this.Stage, _ex));
        }

        private void ReportFailure(string _message)
        {
            // A mandatory failure throws a new exception carrying the message. Otherwise the
            // message is logged as an error and execution continues.
            if (this.m_mandatory)
            {
                throw new Exception(_message);
            }
            AudioServiceLogger.Instance.LogMessage(_message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
        }
    }
}
