/*
 * Serves one fixed proxy chosen from the WOV mode at construction: Mva or Disabled each get their
 * own decorator. Notifications and trigger registrations are accepted but ignored, so the proxy
 * never changes.
 */
using System;
using MiteRia.DataTypes;
using MiteRia.Proxy.ClientProxy;
using MiteRia.Controllers;
using MiteRia.MultiPa.WovSessions;

namespace MiteRia.Proxy.ApiVersionSelection
{
    using IIntelClientProxy = MiteRia.Proxy.ClientProxy.IIntelClientProxy;
    public class NotSupportedClientProxyApiVersionSelector : IClientProxyApiVersionSelector, INotify
    {
        private IIntelClientProxy m_clientProxy;

        public NotSupportedClientProxyApiVersionSelector(IControl _control, IWovSessionManager _wovSessionManager, WovMode _wovMode)
        {
            switch (_wovMode)
            {
                case WovMode.Mva:
                    m_clientProxy = new MvaIntelClientProxyDecorator(_control, _wovSessionManager);
                    break;
                case WovMode.Disabled:
                    m_clientProxy = new WovDisabledIntelClientProxyDecorator(_control, _wovSessionManager);
                    break;
                default:
                    // Any other mode value stops construction with an exception that names the
                    // mode.
                    throw new Exception($"Unexpected wov mode: {_wovMode}.");
            }
        }

        /// <summary>
        /// Returns the same instance on every call, for the lifetime of this selector.
        /// </summary>
        public IIntelClientProxy GetClientProxy()
        {
            return m_clientProxy;
        }

        public void Notify()
        {
            // nothing
        }

        public void Notify(string _typeName, string _callingMethodName, params string[] _parameterNames)
        {
            // nothing
        }

        public void RegisterTrigger(object _tiriggerObject)
        {
            // nothing
        }
    }
}
