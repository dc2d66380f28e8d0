using System.Runtime.InteropServices;
using MiteRia.Logger;
using MiteRia.Proxy;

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

        public bool IsInitialized { get; private set; }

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
            if (IsInitialized)
            {
                RpcServerDeinit();
                IsInitialized = false;
                AudioServiceLogger.Instance.LogInfoMessage("RPC server deinitialized.");
            }
        }
    }
}
