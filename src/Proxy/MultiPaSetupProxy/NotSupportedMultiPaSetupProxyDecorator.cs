/*
 * Turns the full setup implementation into one that refuses each call with a fixed error code,
 * logging the calling method's name. Every public method except GetMultiPaApiVersion is overridden
 * to reject, so rejected calls never reach the session manager or change the ref arguments.
 * GetParameterBase stays open for subclasses that want to let particular calls through to the real
 * implementation.
 */
using MiteRia.DataTypes;
using MiteRia.MultiPa.ParametersHandling;
using MiteRia.MultiPa.WovSessions;
using System;
using System.Runtime.CompilerServices;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    public class NotSupportedMultiPaSetupProxyDecorator : IntelMultiPaSetupProxyImplementation
    {
        /// <summary>
        /// The code is set once in the constructor and returned by every rejected call.
        /// </summary>
        protected MultiPaSetupErrorCodes m_rejectionErrorCode;
        public NotSupportedMultiPaSetupProxyDecorator(IWovSessionManager _wovSessionManager, MultiPaSetupErrorCodes _rejectionErrorCode, IParametersHandlingController _paramsHandling = null) 
            : base(_wovSessionManager, _paramsHandling)
        {
            m_rejectionErrorCode = _rejectionErrorCode;
        }

        #region Overridden members

        public override uint AssistantSubscribe(Guid _appGuid, string _vendorAcronym, uint _appLanguage)
        {
            return RejectFunctionCall();
        }

        public override void AssistantUnsubscribe(Guid _appGuid)
        {
            // The method is void, so the rejection is only logged.
            LogRejectionMessage();
        }

        public override uint RegisterPdt(Guid _appGuid, uint _flags)
        {
            return RejectFunctionCall();
        }

        public override uint RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved, uint _flags)
        {
            return RejectFunctionCall();
        }

        public override uint AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, string _svModelPath, string _reserved)
        {
            return RejectFunctionCall();
        }

        public override uint UnregisterPdt(Guid _appGuid)
        {
            return RejectFunctionCall();
        }

        public override uint UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier)
        {
            return RejectFunctionCall();
        }

        public override uint RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier)
        {
            return RejectFunctionCall();
        }

        public override uint QueryCapabilities(string _vendorAcronym, ref ushort _numberOfSupportedLanguages, ref uint[] _supportedLanguages)
        {
            // The ref arguments are left exactly as the caller passed them.
            return RejectFunctionCall();
        }

        public override uint QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas)
        {
            return RejectFunctionCall();
        }

        public override uint SetParameter(Guid _appGuid, uint _parameterId, uint _reserved, bool _nonVolatile, byte[] _parameterValue)
        {
            return RejectFunctionCall();
        }

        public override uint GetParameter(Guid _appGuid, uint _parameterId, uint _reserved, ref byte[] _parameterValue, ref uint _parameterSize)
        {
            return RejectFunctionCall();
        }

        public override uint AddSid(Guid _appGuid, uint _modelId)
        {
            return RejectFunctionCall();
        }

        public override uint RemoveSid(Guid _appGuid, uint _modelId)
        {
            return RejectFunctionCall();
        }

        public override uint StartEnrollment(Guid _appGuid, uint _reserved)
        {
            return RejectFunctionCall();
        }

        public override uint FeedEnrollmentData(Guid _appGuid, byte[] _utteranceAudioData, uint _utteranceDataSize, uint _utteranceType, string _utteranceTranscript, uint _commandEndFrame)
        {
            return RejectFunctionCall();
        }

        public override uint CompleteEnrollment(Guid _appGuid, uint _modelId)
        {
            return RejectFunctionCall();
        }

        public override uint RemoveEnrollment(Guid _appGuid, uint _modelId)
        {
            return RejectFunctionCall();
        }

        public override uint QueryEnrollmentConfiguration(Guid _appGuid, ref string _configurationDescription)
        {
            return RejectFunctionCall();
        }
        #endregion Overridden members

        protected uint GetParameterBase(Guid _appGuid, uint _parameterId, uint _reserved, ref byte[] _parameterValue, ref uint _parameterSize)
        { 
            // The base call binds directly to the full implementation's GetParameter, skipping
            // this class's rejecting override. This is how subclasses read a parameter for real.
            return base.GetParameter(_appGuid, _parameterId, _reserved, ref _parameterValue, ref _parameterSize);
        }

        /// <summary>
        /// CallerMemberName fills in the overriding method's name, for example "RegisterPdt".
        /// </summary>
        private uint RejectFunctionCall([CallerMemberName] string _functionName = "")
        {
            // The name is passed on explicitly, because otherwise the log would name
            // RejectFunctionCall.
            LogRejectionMessage(_functionName);
            return (uint)m_rejectionErrorCode;
        }

        private void LogRejectionMessage([CallerMemberName] string _functionName = "")
        {
            // For example, with MultiPaRpcCommunicationError a rejected RegisterPdt logs
            // "RegisterPdt rejected. Reason - MultiPaRpcCommunicationError.".
            Logger.AudioServiceLogger.Instance.LogErrorMessage(
                string.Format("{0} rejected. Reason - {1}.", _functionName, m_rejectionErrorCode), Logger.ServiceLogComponentsMask.AudioService);
        }
    }
}
