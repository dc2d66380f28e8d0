/*
 * Extends the multi-PA setup implementation so that HWKWS is subscribed automatically in Windows
 * VAD API mode. When another assistant subscribes and HWKWS is not yet registered, HWKWS is
 * subscribed and its PDT is registered first. When the only other registered assistant
 * unsubscribes, HWKWS is removed again. Both overrides read the registered assistants from the WOV
 * session manager's configuration, and both leave the actual subscription work to the base class.
 */
using MiteRia.Controllers;
using MiteRia.DataTypes;
using System;
using System.Linq;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    public class SubscribeHwkwsAfterFirstPaMpaSetupProxyImpl : IntelMultiPaSetupProxyImplementation
    {
        private IControl m_control;
        public SubscribeHwkwsAfterFirstPaMpaSetupProxyImpl(IControl _control, MultiPa.WovSessions.IWovSessionManager _wovSessionManager, MultiPa.ParametersHandling.IParametersHandlingController _paramsHandling = null)
            : base(_wovSessionManager, _paramsHandling)
        {
            m_control = _control;
        }
        /// <summary>
        /// The caller's own subscription always goes ahead, whatever happened to HWKWS. The status
        /// returned is always the one from the caller's own subscription.
        /// </summary>
        public override UInt32 AssistantSubscribe(Guid _appGuid, string _vendorAcronym, uint _appLanguage)
        {
            MultiPa.PersonalAssistant hwkws = MultiPa.PersonalAssistant.HwkwsAssistant;

            bool willRemoveHwkws = false;
            // HWKWS is added only when all three conditions hold: it is not among the registered
            // assistants, the caller is not HWKWS itself, and the API mode is Windows VAD.
            if (!m_wovSessionManager.GetWovConfiguration().GetRegisteredAssistants(true).Select(cfg => cfg.Assistant).Contains(hwkws) && _vendorAcronym != hwkws.Acronym && m_control.GetWovAPIMode() == Calrino_WOV_API_Mode.Calrino_WOV_API_Mode_Windows_VAD)
            {
                MultiPaSetupErrorCodes hwkwsError = MultiPaSetupErrorCodes.MultiPaSuccess;
                hwkwsError = (MultiPaSetupErrorCodes)base.AssistantSubscribe(MultiPa.PersonalAssistant.AutoSubscribedHwkwsGuid, hwkws.Acronym, _appLanguage);

                if (hwkwsError == MultiPaSetupErrorCodes.MultiPaSuccess)
                {
                    // The PDT is registered with flags 0. If registration fails, the new HWKWS
                    // subscription is removed, so HWKWS is never left subscribed without a PDT.
                    hwkwsError = (MultiPaSetupErrorCodes)RegisterPdt(hwkws.Id, (UInt32)0);
                    if (hwkwsError != MultiPaSetupErrorCodes.MultiPaSuccess)
                    {
                        Logger.AudioServiceLogger.Instance.LogErrorMessage(string.Format("AutoSubscribe - Failed to register PDT for HWKWS with status: {0}.", hwkwsError), Logger.ServiceLogComponentsMask.AudioService);
                        base.AssistantUnsubscribe(hwkws.Id);
                    }
                    else
                    {
                        // This flag is set only when both the subscription and the PDT
                        // registration succeed. An unsupported language only logs a warning and
                        // leaves nothing to undo.
                        willRemoveHwkws = true;
                    }
                }
                else if (hwkwsError == MultiPaSetupErrorCodes.MultiPaLanguageNotSupported)
                {
                    Logger.AudioServiceLogger.Instance.LogWarningMessage(string.Format("AutoSubscribe - Language: {0} is not supported by HWKWS in MPA context.", _appLanguage), Logger.ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    Logger.AudioServiceLogger.Instance.LogErrorMessage(string.Format("AutoSubscribe - Failed to subscribe HWKWS with status: {0}.", hwkwsError), Logger.ServiceLogComponentsMask.AudioService);
                }
            }

            UInt32 result = base.AssistantSubscribe(_appGuid, _vendorAcronym, _appLanguage);
            // HWKWS is rolled back when the caller's subscription fails, except for
            // MultiPaAlreadySubscribed. For example, a failure with LanguageNotSupported removes
            // HWKWS, while AlreadySubscribed keeps it, because that status is skipped by this
            // check.
            if (willRemoveHwkws && result != (UInt32)MultiPaSetupErrorCodes.MultiPaAlreadySubscribed)
            {
                if (result != (UInt32)MultiPaSetupErrorCodes.MultiPaSuccess)
                {
                    Logger.AudioServiceLogger.Instance.LogInfoMessage(string.Format("AutoSubscribe - Removing HWKWS because of unsuccessful result with assistant subscribe {0}.", (MultiPaSetupErrorCodes)result), Logger.ServiceLogComponentsMask.AudioService);
                    base.AssistantUnsubscribe(hwkws.Id);
                }
            }
            return result;
        }
        public override void AssistantUnsubscribe(Guid _appGuid)
        {
            MultiPa.PersonalAssistant hwkws = MultiPa.PersonalAssistant.HwkwsAssistant;
            // A count of 2 means HWKWS plus one other assistant. For example, with an
            // auto-subscribed HWKWS and assistant A registered, unsubscribing A removes HWKWS
            // first and then A. The check does not compare _appGuid with the other assistant's id.
            if (m_wovSessionManager.GetWovConfiguration().GetRegisteredAssistants(true).Any(cfg => (cfg.Assistant.Id == hwkws.Id && cfg.Assistant.IsAutoSubscribed)) && m_wovSessionManager.GetWovConfiguration().GetRegisteredAssistants(true).Count( ) == 2)
            {
                Logger.AudioServiceLogger.Instance.LogInfoMessage("AutoSubscribe - Removing HWKWS because unsubscribed assistant was the only one that has been trully subscribed.", Logger.ServiceLogComponentsMask.AudioService);
                base.AssistantUnsubscribe(hwkws.Id);
            }
            // The requested assistant is unsubscribed in every case, after any HWKWS removal.
            base.AssistantUnsubscribe(_appGuid);

        }
    }
}
