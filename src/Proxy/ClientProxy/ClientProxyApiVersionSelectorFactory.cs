/*
 * Chooses the client proxy API version selector from the WOV mode that the control reports. Legacy
 * mode gets the full ClientProxyApiVersionSelector. Hybrid and pure software modes get a selector
 * that disables the client proxy API. Any other mode throws inside the try block; the catch logs
 * the message and builds the legacy selector instead, so an unknown mode still yields a working
 * selector.
 */
using MiteRia.Logger;
using MiteRia.Proxy.ApiVersionSelection;
using System;

namespace MiteRia.Proxy.ClientProxy
{
    using MiteRia.Controllers;
    using MiteRia.DataTypes;
    using MiteRia.MultiPa.WovSessions;

    public class ClientProxyApiVersionSelectorFactory
    {
        public static IClientProxyApiVersionSelector Create(IControl _control, IWovSessionManager _wovSessionManager)
        {
            IClientProxyApiVersionSelector proxyApiVersionSelector = null;
            // The mode is read outside the try block, so an exception from GetWovMode reaches the
            // caller instead of triggering the legacy fallback below.
            WovMode wovMode = _control.GetWovMode();

            try
            {
                switch (wovMode)
                {
                    case WovMode.WOV_MODE_LEGACY:
                        proxyApiVersionSelector = new ClientProxyApiVersionSelector(_control, _wovSessionManager);
                        break;
                    case WovMode.WOV_MODE_HYBRID:
                        //Selector for disabling client proxy API.
                        proxyApiVersionSelector = new NotSupportedClientProxyApiVersionSelector(_control, _wovSessionManager, wovMode);
                        break;
                    case WovMode.WOV_MODE_PURE_SW:
                        //Selector for disabling client proxy API.
                        proxyApiVersionSelector = new NotSupportedClientProxyApiVersionSelector(_control, _wovSessionManager, wovMode);
                        break;
                    default:
                        throw new Exception(string.Format("Wrong wov mode: {0}.", wovMode));
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(e.Message, ServiceLogComponentsMask.AudioService);
                // This fallback also runs if either constructor above throws. If this constructor
                // throws here as well, the exception reaches the caller.
                proxyApiVersionSelector = new ClientProxyApiVersionSelector(_control, _wovSessionManager);
                AudioServiceLogger.Instance.LogInfoMessage("Created default proxy selector", ServiceLogComponentsMask.AudioService); 
            }

            return proxyApiVersionSelector;
        }
    }
}
