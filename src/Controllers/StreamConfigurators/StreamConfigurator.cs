/*
 * Base class for stream configurators. IsRequired decides from speech mode, phase and a
 * per-instance configured flag whether a step should run. Configure runs the subclass's
 * ConfigurationMethod and stores its result as that flag, and Reset clears the flag so the step
 * can run again. Exceptions from ConfigurationMethod go to the subclass's ExceptionHandler, which
 * either logs them or rethrows.
 */
using System;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Controllers.StreamConfigurators
{
    public abstract class StreamConfigurator : IStreamConfigurator
    {
        protected readonly eIntcSpeechMode m_mode;

        protected readonly ConfigurationPhase m_phase;

        private bool m_isConfigured;

        private string m_name;

        public string Name
        {
            get
            {
                // Falls back to the runtime type name when no subclass has set a name.
                return m_name ?? base.GetType().Name;
            }
            protected set
            {
                m_name = value;
            }
        }

        public StreamConfigurator(eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            this.m_mode = _mode;
            this.m_phase = _phase;
        }

        public void Configure(KsStatus _deviceConfiguration)
        {
            try
            {
                AudioServiceLogger.Instance.LogVerboseMessage(this.Name + ": configuration start.", ServiceLogComponentsMask.AudioService);
                // Only a normal return updates the flag. If ConfigurationMethod throws, the
                // earlier value stays.
                this.m_isConfigured = this.ConfigurationMethod(_deviceConfiguration);
                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0}: configuration end ({1}).", this.Name, this.m_isConfigured), ServiceLogComponentsMask.AudioService);
            }
            catch (Exception ex)
            {
                this.ExceptionHandler(ex);
            }
        }

        public virtual bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase)
        {
            // The WovConfigurationUpdate phase skips the already-configured check, so
            // configurators registered for it run again on every update. Other phases keep running
            // only until one run returns true or Reset is called.
            return this.CheckSpeechMode(_mode) && this.CheckPhaseConfiguration(_phase) && (_phase == ConfigurationPhase.WovConfigurationUpdate || !this.IsConfigured());
        }

        public virtual void Reset()
        {
            this.m_isConfigured = false;
        }

        protected virtual bool CheckSpeechMode(eIntcSpeechMode _mode)
        {
            // Speech modes are compared by enum order. A configurator set up for dingless mode
            // also qualifies for any higher enum value.
            return _mode >= this.m_mode;
        }

        protected virtual bool CheckPhaseConfiguration(ConfigurationPhase _phase)
        {
            // HasFlag is true when every bit of the requested phase is set in m_phase. A
            // configurator built with several phases ORed together therefore matches each of them.
            return this.m_phase.HasFlag(_phase);
        }

        protected virtual bool IsConfigured()
        {
            bool isConfigured = this.m_isConfigured;
            if (isConfigured)
            {
                AudioServiceLogger.Instance.LogVerboseMessage(this.Name + ": already configured.", ServiceLogComponentsMask.AudioService);
            }
            return isConfigured;
        }

        protected abstract bool ConfigurationMethod(KsStatus _deviceConfiguration);

        protected abstract void ExceptionHandler(Exception _ex);
    }
}
