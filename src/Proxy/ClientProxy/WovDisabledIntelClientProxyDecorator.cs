/*
 * Builds a NotSupportedIntelClientProxyDecorator configured with the control, the session manager
 * and AUDIO_ERROR_CONNETION_LOST, adding no members of its own.
 */
using MiteRia.Controllers;
using MiteRia.MultiPa.WovSessions;

namespace MiteRia.Proxy.ClientProxy
{
    public class WovDisabledIntelClientProxyDecorator : NotSupportedIntelClientProxyDecorator
    {
        public WovDisabledIntelClientProxyDecorator(IControl _control, IWovSessionManager _wovSessionManager)
            : base(_control, _wovSessionManager, CalrinoAudioTypes.eAudioErrorCodes.AUDIO_ERROR_CONNETION_LOST)
        {
        }
    }
}
