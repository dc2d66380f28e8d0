using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MiteRia.Aca.Feature;
using MiteRia.Feature;
using MiteRia.Feature.Wov;
using MiteRia.Logger;
using MiteRia.Proxy;
using MiteRia.Proxy.AcaProxy;
using MiteRia.Proxy.ClientProxy;
using MiteRia.Proxy.MultiPaSetupProxy;

namespace MiteRia.RpcService
{
    /// <summary>
    /// Starts and stops the native RPC server (RpcServer.dll) that serves client applications; the
    /// features hand their callbacks to it through its Set...Delegate exports.
    /// </summary>
    public class RpcServerWrapper : IRpcServer
    {
        [DllImport("RpcServer.dll", EntryPoint = "RpcServerInit")]
        private static extern int RpcServerInit();

        [DllImport("RpcServer.dll", EntryPoint = "RpcServerDeinit")]
        private static extern int RpcServerDeinit();

        private readonly List<IDisposable> m_rpcProxies = new List<IDisposable>();

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Wraps each of the feature's proxies in its RPC proxy, which hands the proxy's callbacks
        /// to RpcServer.dll.
        /// </summary>
        public void SetProxy(IFeature _feature)
        {
            var wovFeature = _feature as IWovFeature;
            if (wovFeature != null)
            {
                if (wovFeature.MultiPaSetupProxy != null)
                {
                    var multiPaProxy = new RpcIntelMultiPaProxy(wovFeature.MultiPaSetupProxy);
                    multiPaProxy.Init();
                    m_rpcProxies.Add(multiPaProxy);
                }

                if (wovFeature.IntelClientProxy != null)
                {
                    var clientProxy = new RpcIntelClientProxy(wovFeature.IntelClientProxy);
                    clientProxy.Init();
                    m_rpcProxies.Add(clientProxy);
                }
            }

            var acaFeature = _feature as IAcaFeature;
            if (acaFeature?.Proxy != null)
            {
                var acaProxy = new RpcAcaProxy(acaFeature.Proxy);
                acaProxy.Init();
                m_rpcProxies.Add(acaProxy);
            }

            AudioServiceLogger.Instance.LogInfoMessage($"RPC proxies of feature {_feature.Name} registered.");
        }

        public void Init()
        {
            if (IsInitialized)
            {
                return;
            }

            int result = RpcServerInit();
            IsInitialized = result == 0;
            if (IsInitialized)
            {
                AudioServiceLogger.Instance.LogInfoMessage("RPC server initialized.");
            }
            else
            {
                AudioServiceLogger.Instance.LogErrorMessage($"RPC server initialization failed, result: {result}.");
            }
        }

        public void Deinit()
        {
            // The callbacks are taken back before the server stops, so no call reaches a proxy
            // that is going away.
            m_rpcProxies.ForEach(proxy => proxy.Dispose());
            m_rpcProxies.Clear();
            if (IsInitialized)
            {
                RpcServerDeinit();
                IsInitialized = false;
                AudioServiceLogger.Instance.LogInfoMessage("RPC server deinitialized.");
            }
        }
    }
}
