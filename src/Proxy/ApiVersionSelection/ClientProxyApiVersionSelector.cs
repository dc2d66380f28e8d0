/*
 * Picks which IIntelClientProxy implementation serves clients, based on which registered trigger
 * method is called first. The constructor scans an assembly for concrete proxy types that carry
 * ApiSwitchTriggerAttribute and creates one instance per state value. It uses the instance with
 * the highest state as the default. RegisterTrigger maps the signatures of attributed methods on a
 * caller's object to states. Notify, called from inside such a method, then fixes the selected
 * proxy and sets 24-bit support on the control. A trigger counts only if it was registered before
 * its method calls Notify, and once a proxy is selected it never changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using MiteRia.Controllers;
using MiteRia.Logger;
using MiteRia.MultiPa.WovSessions;
using MiteRia.Proxy.ClientProxy;

namespace MiteRia.Proxy.ApiVersionSelection
{
    using IIntelClientProxy = MiteRia.Proxy.ClientProxy.IIntelClientProxy;
    public class ClientProxyApiVersionSelector : IClientProxyApiVersionSelector, INotify
    {
        private IControl m_control;
        private IWovSessionManager m_wovSessionManager;
        protected IIntelClientProxy m_defaultClientProxy;
        protected IIntelClientProxy m_selectedClientProxy;
        protected IExecutingAssemblyFactory m_assemblyFactory;
        /// <summary>
        /// Keys are strings built by GetCallerSignature; registering the same signature again
        /// overwrites its state, so the last registration wins.
        /// </summary>
        protected Dictionary<string, ClientProxyApiState> m_triggersDictionary;
        /// <summary>
        /// Holds one proxy per state; if two scanned types declare the same state, the one scanned
        /// later replaces the earlier.
        /// </summary>
        protected Dictionary<ClientProxyApiState, IIntelClientProxy> m_apiProxies;

        public ClientProxyApiVersionSelector(
            IControl _control, 
            IWovSessionManager _wovSessionManager, 
            IExecutingAssemblyFactory _assemblyFactory = null)
        {
            m_triggersDictionary = new Dictionary<string, ClientProxyApiState>();
            m_apiProxies = new Dictionary<ClientProxyApiState, IIntelClientProxy>();

            m_control = _control;
            m_wovSessionManager = _wovSessionManager;

            // With no factory given, the scan covers the assembly this code runs in.
            m_assemblyFactory = _assemblyFactory ?? new ExecutingAssemblyFactory();
            ScanAssembly();

            // The default is the proxy with the greatest state value; if the scan created none,
            // Max over the empty key set throws and construction fails.
            m_defaultClientProxy = m_apiProxies[m_apiProxies.Keys.Max()];
        }

        public IIntelClientProxy GetClientProxy()
        {
            // A selection made by Notify takes priority; until then every caller gets the default.
            return m_selectedClientProxy ?? m_defaultClientProxy;
        }

        public void Notify()
        {
            // Frame 1 is the method that called Notify(), so its declaring type name, method name
            // and parameter type names form the same signature format that RegisterTrigger stored.
            var frame = new StackFrame(1);
            var method = frame.GetMethod();

            Notify(
                method.DeclaringType.Name,
                method.Name,
                method.GetParameters().Select(param => param.ParameterType.Name).ToArray());
        }

        public void Notify(string _typeName, string _methodName, params string[] _parameterNames)
        {
            // After the first successful selection all later notifications are ignored, including
            // their logging.
            if (m_selectedClientProxy == null)
            {
                string callerSignature = GetCallerSignature(_typeName, _methodName, _parameterNames);
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Function: " + callerSignature + " has been invoked.",
                    ServiceLogComponentsMask.ApiDiscovery);

                if (m_triggersDictionary.ContainsKey(callerSignature))
                {
                    // An Unknown state, or a state with no proxy instance, leaves the selection
                    // open so a later trigger can still choose.
                    if (m_triggersDictionary[callerSignature] != ClientProxyApiState.Unknown &&
                        m_apiProxies.ContainsKey(m_triggersDictionary[callerSignature]))
                    {
                        m_selectedClientProxy = m_apiProxies[m_triggersDictionary[callerSignature]];

                        AudioServiceLogger.Instance.LogVerboseMessage(
                            $"Function: {callerSignature} is registered with trigger type: " +
                            $"{m_triggersDictionary[callerSignature]}." +
                            " Selected client proxy api instance: " + m_selectedClientProxy.GetType().Name,
                            ServiceLogComponentsMask.ApiDiscovery);

                        // This relies on the order of the state values: any state at or above
                        // Api2AndWovBufferSupported turns 24-bit support on, and every lower state
                        // turns it off.
                        if (m_triggersDictionary[callerSignature] >= ClientProxyApiState.Api2AndWovBufferSupported)
                        {
                            m_control.Set24bitSupport(true);
                        }
                        else
                        {
                            m_control.Set24bitSupport(false);
                        }
                    }
                }
            }
        }

        public void RegisterTrigger(object _triggerObject)
        {
            // It uses the runtime type, so signatures carry the concrete class name, which must
            // match the DeclaringType name seen later by Notify.
            Type type = _triggerObject.GetType();

            // Covers public and non-public instance methods; static methods are not scanned.
            const BindingFlags methodFlags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            var methods = type.GetMethods(methodFlags);
            foreach (MethodInfo method in methods)
            {
                var attributes = method.GetCustomAttributes(typeof(ApiSwitchTriggerAttribute), true);
                foreach (ApiSwitchTriggerAttribute attribute in attributes)
                {
                    // For a method Start(int, string) on class Mic, the signature is
                    // "Mic_Start_Int32_String"; a parameterless Stop gives "Mic_Stop_" with a
                    // trailing underscore.
                    string methodSignature = GetCallerSignature(
                        type.Name,
                        method.Name,
                        method.GetParameters().Select(param => param.ParameterType.Name));

                    m_triggersDictionary[methodSignature] = attribute.ApiSwitch;

                    AudioServiceLogger.Instance.LogVerboseMessage(
                        $"Registering trigger: {attribute.ApiSwitch} for function: {methodSignature}",
                        ServiceLogComponentsMask.ApiDiscovery);
                }
            }
        }

        private void ScanAssembly()
        {
            Type[] types = m_assemblyFactory.GetAssembly().GetTypes();

            foreach (Type type in types)
            {
                // IsAssignableFrom is also true for the interface itself and for abstract
                // implementers, so the next check keeps only types that can be instantiated.
                if (typeof(IIntelClientProxy).IsAssignableFrom(type))
                {
                    if (!type.IsInterface && !type.IsAbstract)
                    {
                        AudioServiceLogger.Instance.LogVerboseMessage(
                            "Found type: " + type.Name + " implementing interface: IIntelClientProxy",
                            ServiceLogComponentsMask.ApiDiscovery);

                        // Only an attribute declared directly on the type counts; a type without
                        // one is found but not registered.
                        var attribute = type.GetCustomAttribute<ApiSwitchTriggerAttribute>(false);
                        if (attribute != null)
                        {
                            AudioServiceLogger.Instance.LogVerboseMessage(
                                $"Type: {type.Name} has attribute: " +
                                $"{nameof(ApiSwitchTriggerAttribute)} " +
                                $"value: {attribute.ApiSwitch}",
                                ServiceLogComponentsMask.ApiDiscovery);

                            // Each proxy type must have a constructor taking the control and the
                            // session manager, or CreateInstance throws during the scan.
                            m_apiProxies[attribute.ApiSwitch] = (IIntelClientProxy)Activator.CreateInstance(
                                type,
                                m_control,
                                m_wovSessionManager);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parameter type names are joined with underscores and appended after the type and method
        /// names; only short type names are used, so same-named types in different namespaces
        /// produce equal signatures.
        /// </summary>
        private string GetCallerSignature(string _typeName, string _methodName, IEnumerable<string> _methodParameters)
        {
            return $"{_typeName}_{_methodName}_{string.Join("_", _methodParameters.ToArray())}";
        }
    }
}
