/*
 * Hands callers one client proxy, an MvaIntelClientProxyDecorator built once from the control and
 * session manager at construction; the notification and trigger-registration members do nothing.
 */
using MiteRia.Proxy.ClientProxy;

namespace MiteRia.Proxy.ApiVersionSelection
{
    using IIntelClientProxy = MiteRia.Proxy.ClientProxy.IIntelClientProxy;
    public class MvaClientProxyApiVersionSelector : IClientProxyApiVersionSelector, INotify
    {
        private IIntelClientProxy m_clientProxy;

        public MvaClientProxyApiVersionSelector(
            Controllers.IControl _control,
            MultiPa.WovSessions.IWovSessionManager _wovSessionManager)
        {
            m_clientProxy = new MvaIntelClientProxyDecorator(_control, _wovSessionManager);
        }

        /// <summary>
        /// Returns the instance built in the constructor, so every call on one selector yields the
        /// same object.
        /// </summary>
        public IIntelClientProxy GetClientProxy()
        {
            return m_clientProxy;
        }

        public void Notify() { }
        public void Notify(string _typeName, string _callingMethodName, params string[] _parameterNames) { }
        
        public void RegisterTrigger( object _tiriggerObject)
        {
        }   
    }
}
