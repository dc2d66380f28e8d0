/*
 * Before the stream is created, in speech-only mode or any mode ranked above it, has the WOV
 * session manager configure its pp dll clients for the current device.
 */
using System;
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.DataTypes;
using MiteRia.MultiPa.WovSessions;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class PpDllClientConfigurator : StreamConfigurator
    {
        private readonly IIntelWovControl m_control;

        private readonly IWovSessionManager m_sessionManager;

        public PpDllClientConfigurator(IIntelWovControl _control, IWovSessionManager _sessionManager) : base(eIntcSpeechMode.IntelSpeechModeSpeechOnly, ConfigurationPhase.PreStreamCreation)
        {
            this.m_control = _control;
            this.m_sessionManager = _sessionManager;
        }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            this.m_sessionManager.ConfigurePpDllClients(_deviceConfiguration);
            // Always returns false, so the configurator is never marked configured and runs again
            // on every matching pass.
            return false;
        }

        protected override bool CheckPhaseConfiguration(ConfigurationPhase _phase)
        {
            // Uses an exact match instead of the base HasFlag test, so only the single
            // pre-stream-creation phase value qualifies.
            return this.m_phase == _phase;
        }

        protected override void ExceptionHandler(Exception _ex)
        {
            // Rethrows wrapped, so a session manager failure leaves Configure as an exception.
            throw new Exception(string.Format("Pp dll configuration failed:\n{0}", _ex));
        }
    }
}
