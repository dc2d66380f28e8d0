/*
 * Serves the MultiPa setup calls on top of an IWovSessionManager, logging each call and returning
 * its status as a uint. Calls that change setup first fetch the manager's configuration into
 * m_temporaryConfiguration and apply one change to it through DoActionAndUpdateConfiguration. That
 * helper hands the configuration back to the manager only when the change succeeds and the
 * configuration's own UpdateConfiguration returns true. QueryCapabilities, QueryCurrentLanguage
 * and GetParameter read the manager's configuration directly and never touch that field. The Sid
 * and enrollment calls only log and report success.
 */
using MiteRia.DataTypes;
using MiteRia.MultiPa;
using MiteRia.MultiPa.ParametersHandling;
using MiteRia.MultiPa.WovSessions;
using System;
using System.Linq;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    /// <summary>
    /// Every public method is virtual so the decorator subclasses can replace it. Each changing
    /// call reassigns m_temporaryConfiguration before using it, so a value left from an earlier
    /// call is never reused.
    /// </summary>
    public class IntelMultiPaSetupProxyImplementation : IIntelMultiPaSetupProxy
    {
        #region Public members

        /// <summary>
        /// GetMultiPaApiVersion returns these two constants, which gives version 1.3.
        /// </summary>
        public const uint INTEL_MULTI_PA_SETUP_VERSION_MAJOR = 1;
        public const uint INTEL_MULTI_PA_SETUP_VERSION_MINOR = 3;

        /// <summary>
        /// _paramsHandling is optional: when it is null a new ParametersHandlingController is
        /// created, so m_paramsHandling is never null after construction.
        /// </summary>
        public IntelMultiPaSetupProxyImplementation(IWovSessionManager _wovSessionManager, IParametersHandlingController _paramsHandling = null)
        {
            m_wovSessionManager = _wovSessionManager;
            m_paramsHandling = _paramsHandling ?? new ParametersHandlingController();
        }

        public virtual uint AssistantSubscribe(Guid _appGuid, string _vendorAcronym, uint _appLanguage)
        {
            // This must run before the helper, because the helper reads and commits the field
            // rather than taking the configuration as an argument.
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("AssistantSubscribe: \n\tGuid: {0}\n\tAcronym: {1}\n\tLangCode: {2}", _appGuid, _vendorAcronym, _appLanguage), Logger.ServiceLogComponentsMask.AudioService);

            // The lambda returns a status, so the Func overload of the helper is chosen. A failing
            // Add returns its error code at once and nothing is committed.
            var result = DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.Add(_appGuid, _vendorAcronym, _appLanguage));

            // This is a special case for a full list. When the subscriber is HwkwsAssistant, every
            // assistant now configured is removed and the Add is tried again.
            if(result == (uint)MultiPaSetupErrorCodes.MultiPaMaximalNumberOfPaReached && _appGuid == PersonalAssistant.HwkwsAssistant.Id)
            {
                // ToList collects all assistants before the first Remove runs, so the sequence
                // from GetPaConfigurations is not being enumerated while entries are removed.
                m_temporaryConfiguration.GetPaConfigurations().Select(config => config.Assistant).ToList().ForEach(assistant => 
                {
                    m_temporaryConfiguration.Remove(assistant.Id);
                });

                // This Add is called directly rather than through the helper, so the removals and
                // this addition are not yet committed here. Its status replaces result.
                result = (uint)m_temporaryConfiguration.Add(_appGuid, _vendorAcronym, _appLanguage);

                if(result == (uint)MultiPaSetupErrorCodes.MultiPaSuccess)
                {
                    // The block lambda returns nothing, so the void helper overload runs. It goes
                    // on to UpdateConfiguration after HandleHwkwsLanguagePriority and calls
                    // UpdateWovConfiguration when that returns true. Its status does not change
                    // result.
                    DoActionAndUpdateConfiguration(() => 
                    {
                        m_wovSessionManager.HandleHwkwsLanguagePriority();
                    } );
                }
            }

            // The returned value is the status from the first Add and its commit, or the second
            // Add's status when the Hwkws case was taken.
            return result;
        }

        public virtual void AssistantUnsubscribe(Guid _appGuid)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("AssistantUnsubscribe: \n\tGuid: {0}", _appGuid), Logger.ServiceLogComponentsMask.AudioService);

            // The block lambda picks the void helper overload, so the Remove is always followed by
            // a commit attempt. The method is void, so the caller sees no status.
            DoActionAndUpdateConfiguration(() => { m_temporaryConfiguration.Remove(_appGuid); });
        }

        public virtual uint RegisterPdt(Guid _appGuid, uint _flags)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("RegisterPdt: \n\tGuid: {0}\n\tFlags: {1}", _appGuid, _flags), Logger.ServiceLogComponentsMask.AudioService);

            // The call returns the RegisterPdt status when that status is not success. Otherwise
            // it returns MultiPaSuccess after a commit, or MultiPaUnknownError when
            // UpdateConfiguration returns false.
            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.RegisterPdt(_appGuid, _flags));
        }

        public virtual uint RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved, uint _flags)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("RegisterUdt: \n\tGuid: {0}\n\tUdtId: {1}\n\tUdtModelPath: {2}\n\tReserved: {3}\n\tFlags {4}"
                    , _appGuid, _udtModelIdentifier, _phraseModelPath, _reserved, _flags)
                , Logger.ServiceLogComponentsMask.AudioService);

            // This follows the same fetch, change and commit path as RegisterPdt, with the
            // configuration's RegisterUdt as the change.
            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.RegisterUdt(_appGuid, _udtModelIdentifier, _phraseModelPath, _reserved, _flags));
        }

        public virtual uint AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, string _svModelPath, string _reserved)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("AddSv: \n\tGuid: {0}\n\tUdtId: {1}\n\tSvId: {2}\n\tSvModelPath: {3}\n\tReserved: {4}", _appGuid, _udtModelIdentifier, _svModelIdentifier, _svModelPath, _reserved), Logger.ServiceLogComponentsMask.AudioService);

            // This follows the same fetch, change and commit path, with the configuration's AddSv
            // as the change.
            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.AddSv(_appGuid, _udtModelIdentifier, _svModelIdentifier, _svModelPath, _reserved));
        }

        public virtual uint UnregisterPdt(Guid _appGuid)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("UnregisterPdt: \n\tGuid: {0}", _appGuid), Logger.ServiceLogComponentsMask.AudioService);

            // The unregister and remove calls below share that path; only the configuration method
            // applied differs.
            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.UnregisterPdt(_appGuid));
        }

        public virtual uint UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("UnregisterUdt: \n\tGuid: {0}\n\tUdtId: {1}", _appGuid, _udtModelIdentifier), Logger.ServiceLogComponentsMask.AudioService);
            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.UnregisterUdt(_appGuid, _udtModelIdentifier));
        }

        public virtual uint RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier)
        {
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("RemoveSv: \n\tGuid: {0}\n\tUdtId: {1}\n\tSvId: {2}", _appGuid, _udtModelIdentifier, _svModelIdentifier), Logger.ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.RemoveSv(_appGuid, _udtModelIdentifier, _svModelIdentifier));
        }

        public virtual uint QueryCapabilities(string _vendorAcronym, ref ushort _numberOfSupportedLanguages, ref uint[] _supportedLanguages)
        {
            // The log shows the value of _numberOfSupportedLanguages on entry.
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("QueryCapabilities: \n\tVendorAcronym: {0}\n\tNumberOfSupportedLang: {1}", _vendorAcronym, _numberOfSupportedLanguages), Logger.ServiceLogComponentsMask.AudioService);

            // This only reads: it queries the manager's configuration directly, and that call
            // fills the ref arguments. Nothing is committed.
            return (uint)m_wovSessionManager.GetWovConfiguration().QueryCapabilities(_vendorAcronym, ref _numberOfSupportedLanguages, ref _supportedLanguages);
        }

        public virtual uint QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                "QueryCurrentLanguage.", Logger.ServiceLogComponentsMask.AudioService);

            // This reads directly from the manager's configuration, with no temporary field and no
            // commit.
            return (uint)m_wovSessionManager.GetWovConfiguration().QueryCurrentLanguage(ref _currentLanguage, ref _numberOfActivePas);
        }

        public virtual void GetMultiPaApiVersion(out uint _major, out uint _minor)
        {
            // The method returns only the constants and needs no session state.
            _major = INTEL_MULTI_PA_SETUP_VERSION_MAJOR;
            _minor = INTEL_MULTI_PA_SETUP_VERSION_MINOR;

            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("Intel MultiPa API version: {0}.{1}.", _major, _minor), Logger.ServiceLogComponentsMask.AudioService);
        }

        public virtual uint SetParameter(Guid _appGuid, uint _parameterId, uint _reserved, bool _nonVolatile, byte[] _parameterValue)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("SetParameter: \n\tGuid: {0}\n\tParameterId: {1}\n\tNonVolatile: {2}.", _appGuid, _parameterId, _nonVolatile)
                , Logger.ServiceLogComponentsMask.AudioService);

            // The field is refreshed after logging but before the helper, which commits it once
            // the parameters controller returns MultiPaSuccess.
            m_temporaryConfiguration = m_wovSessionManager.GetWovConfiguration();
            return DoActionAndUpdateConfiguration(() => m_paramsHandling.SetParameter(m_temporaryConfiguration, _appGuid, _parameterId, _reserved, _nonVolatile, _parameterValue));
        }

        public virtual uint GetParameter(Guid _appGuid, uint _parameterId, uint _reserved, ref byte[] _parameterValue, ref uint _parameterSize)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("GetParameter: \n\tGuid: {0}\n\tParameterId: {1}.", _appGuid, _parameterId)
                , Logger.ServiceLogComponentsMask.AudioService);

            // This reads through the parameters controller from the manager's configuration;
            // nothing is committed.
            return (uint)m_paramsHandling.GetParameter(m_wovSessionManager.GetWovConfiguration()
                , _appGuid, _parameterId, _reserved, ref _parameterValue, ref _parameterSize);
        }

        /// <summary>
        /// AddSid, RemoveSid and the enrollment calls below only log their arguments and return
        /// MultiPaSuccess; they change no configuration.
        /// </summary>
        public virtual uint AddSid(Guid _appGuid, uint _modelId)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("AddSid: \n\tGuid: {0}\n\tModelId: {1}", _appGuid, _modelId), Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public virtual uint RemoveSid(Guid _appGuid, uint _modelId)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("RemoveSid: \n\tGuid: {0}\n\tModelId: {1}", _appGuid, _modelId), Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public virtual uint StartEnrollment(Guid _appGuid, uint _reserved)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("StartEnrollment: \n\tGuid: {0}\n\tReserved: {1}", _appGuid, _reserved), Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public virtual uint FeedEnrollmentData(Guid _appGuid, byte[] _utteranceAudioData, uint _utteranceDataSize, uint _utteranceType, string _utteranceTranscript, uint _commandEndFrame)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("FeedEnrollmentData: \n\tGuid: {0}\n\tUtteranceAudioData: {1}" +
                    "\n\tUtteranceDataSize: {2}\n\tUtteranceType: {3}\n\tUtteranceTranscript: {4}\n\tCommandEndFrame: {5}"
                    , _appGuid, _utteranceAudioData, _utteranceDataSize, _utteranceType, _utteranceTranscript, _commandEndFrame)
                , Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public virtual uint CompleteEnrollment(Guid _appGuid, uint _modelId)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("CompleteEnrollment: \n\tGuid: {0}\n\tModelId: {1}", _appGuid, _modelId), Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public virtual uint RemoveEnrollment(Guid _appGuid, uint _modelId)
        {
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("RemoveEnrollment: \n\tGuid: {0}\n\tModelId: {1}", _appGuid, _modelId), Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        public virtual uint QueryEnrollmentConfiguration(Guid _appGuid, ref string _configurationDescription)
        {
            // This logs the incoming value of _configurationDescription, which is returned
            // unchanged.
            Logger.AudioServiceLogger.Instance.LogInfoMessage(
                string.Format("QueryEnrollmentConfiguration: \n\tGuid: {0}\n\tConfigurationDescription: {1}", _appGuid, _configurationDescription), Logger.ServiceLogComponentsMask.AudioService);

            return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
        }
        #endregion Public members

        #region Protected members

        /// <summary>
        /// The field is protected, so subclasses can reach the same manager this class commits to.
        /// </summary>
        protected IWovSessionManager m_wovSessionManager;
        #endregion Protected members

        #region Private members

        /// <summary>
        /// The helper runs the action, then commits m_temporaryConfiguration only on success. For
        /// example, when the action returns an error code, that code is returned and the manager is
        /// left uncalled. When the action succeeds and UpdateConfiguration returns true,
        /// UpdateWovConfiguration receives the configuration and MultiPaSuccess is returned. When
        /// UpdateConfiguration returns false, the result is MultiPaUnknownError.
        /// </summary>
        private uint DoActionAndUpdateConfiguration(Func<MultiPaSetupErrorCodes> _action)
        {
            var result = _action();

            if (result != MultiPaSetupErrorCodes.MultiPaSuccess)
            {
                return (uint)result;
            }

            if (m_temporaryConfiguration.UpdateConfiguration())
            {
                m_wovSessionManager.UpdateWovConfiguration(m_temporaryConfiguration);

                return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
            }

            return (uint)MultiPaSetupErrorCodes.MultiPaUnknownError;
        }

        /// <summary>
        /// This overload wraps the action so that it always counts as successful, which means a
        /// commit is always attempted. The status of that commit is discarded.
        /// </summary>
        private void DoActionAndUpdateConfiguration(Action _action)
        {
            DoActionAndUpdateConfiguration(() => { _action(); return MultiPaSetupErrorCodes.MultiPaSuccess; } );
        }
        /// <summary>
        /// The configuration is fetched at the start of each changing call, then changed and
        /// committed by the helper. It is null until the first such call.
        /// </summary>
        private IWovConfiguration m_temporaryConfiguration;
        /// <summary>
        /// Set in the constructor and never null afterwards.
        /// </summary>
        private IParametersHandlingController m_paramsHandling;
        #endregion Private members
    }
}
