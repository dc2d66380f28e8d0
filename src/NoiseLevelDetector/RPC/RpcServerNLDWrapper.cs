/*
 * Implements the server wrapper interface by forwarding each delegate setter to the matching
 * static native import, with one call per method and no added logic. This lets the proxy base call
 * the native setters through an interface instance instead of calling the static imports itself.
 */
namespace MiteRia.NoiseLevelDetector.RPC
{
    public class RpcServerNLDWrapper : IRpcServerNLDWrapper
    {
        /// <summary>
        /// The delegate, or null as sent by Dispose, goes straight to the native side. This class
        /// keeps no reference to it, so keeping it alive is up to the caller, as the proxy base
        /// does with its fields.
        /// </summary>
        public void SetNLDGetApiVersionDelegate(RpcServerNLDDelegates.GetApiVersionDelegate _delegate)
        {
            RpcServerNLDImports.SetNLDGetApiVersionDelegate(_delegate);
        }

        public void SetGetNLDNotificationAsyncDelegate(RpcServerNLDDelegates.GetNLDNotificationAsyncDelegate _delegate)
        {
            RpcServerNLDImports.SetGetNLDNotificationAsyncDelegate(_delegate);
        }

        public void SetCancelGetNLDNotificationAsyncDelegate(RpcServerNLDDelegates.CancelGetNLDNotificationAsyncDelegate _delegate)
        {
            RpcServerNLDImports.SetCancelGetNLDNotificationAsyncDelegate(_delegate);
        }

        public void SetRegisterNLDThresholdsDelegate(RpcServerNLDDelegates.RegisterNLDThresholdsDelegate _delegate)
        {
            RpcServerNLDImports.SetRegisterNLDThresholdsDelegate(_delegate);
        }

        public void SetUnregisterNLDThresholdsDelegate(RpcServerNLDDelegates.UnregisterNLDThresholdsDelegate _delegate)
        {
            RpcServerNLDImports.SetUnregisterNLDThresholdsDelegate(_delegate);
        }

        public void SetGetRegisteredNLDThresholdsDelegate(RpcServerNLDDelegates.GetRegisteredNLDThresholdsDelegate _delegate)
        {
            RpcServerNLDImports.SetGetRegisteredNLDThresholdsDelegate(_delegate);
        }

        public void SetDisconnectNLDClientDelegate(RpcServerNLDDelegates.DisconnectNLDClientDelegate _delegate)
        {
            RpcServerNLDImports.SetDisconnectNLDClientDelegate(_delegate);
        }

        public void SetRegisterForPeriodicReportsDelegate(RpcServerNLDDelegates.RegisterForPeriodicReportsDelegate _delegate)
        {
            RpcServerNLDImports.SetRegisterForPeriodicReportsDelegate(_delegate);
        }

        public void SetUnregisterPeriodicReportsDelegate(RpcServerNLDDelegates.UnregisterPeriodicReportsDelegate _delegate)
        {
            RpcServerNLDImports.SetUnregisterPeriodicReportsDelegate(_delegate);
        }
    }
}
