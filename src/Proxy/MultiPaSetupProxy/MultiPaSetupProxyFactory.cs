/*
 * Builds the setup proxy that matches the wov mode read from the control object, using the same
 * session manager in every case.
 */
using MiteRia.Controllers;
using MiteRia.DataTypes;
using MiteRia.MultiPa.WovSessions;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    public static class MultiPaSetupProxyFactory
    {
        public static IIntelMultiPaSetupProxy Create(IControl _control, 
            IWovSessionManager _sessionManager)
        {
            IIntelMultiPaSetupProxy result = null;

            WovMode wovMode = _control.GetWovMode();

            // Mpa, and any unrecognised mode after an error is logged, both get
            // SubscribeHwkwsAfterFirstPaMpaSetupProxyImpl. Mva gets the MVA decorator, and
            // Disabled gets a proxy that rejects calls with MultiPaRpcCommunicationError. So every
            // branch returns a proxy.
            switch(wovMode)
            {
                case WovMode.Mpa:
                    result = new SubscribeHwkwsAfterFirstPaMpaSetupProxyImpl(_control, _sessionManager);
                    break;
                case WovMode.Mva:
                    result = new MvaMultiPaSetupProxyDecorator(_sessionManager);
                    break;
                case WovMode.Disabled:
                    result = new NotSupportedMultiPaSetupProxyDecorator(_sessionManager, MultiPaSetupErrorCodes.MultiPaRpcCommunicationError);
                    break;
                default:
                    Logger.AudioServiceLogger.Instance.LogErrorMessage(
                        string.Format("Wrong wov mode: {0}. Default proxy created.", wovMode), Logger.ServiceLogComponentsMask.AudioService);
                    result = new SubscribeHwkwsAfterFirstPaMpaSetupProxyImpl(_control, _sessionManager);

                    break;
            }

            return result;
        }
    }
}
