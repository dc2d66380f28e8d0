/*
 * Rejects the client proxy calls overridden by its base decorator, using the MVA-mode "call not
 * supported" error code as the result; it adds no behaviour of its own.
 */
namespace MiteRia.Proxy.ClientProxy
{
    using MiteRia.Controllers;
    using MiteRia.DataTypes;
    using MiteRia.MultiPa.WovSessions;
    using CalrinoAudioTypes;
    using System.Runtime.CompilerServices;

    public class MvaIntelClientProxyDecorator : NotSupportedIntelClientProxyDecorator
    {
        public MvaIntelClientProxyDecorator(IControl _control, IWovSessionManager _wovSessionManager) : base(_control, _wovSessionManager, eAudioErrorCodes.AUDIO_ERROR_CALL_NOT_SUPPORTED_IN_MVA_MODE) { }
    }
}
