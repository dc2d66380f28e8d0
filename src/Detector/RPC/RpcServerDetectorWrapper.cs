/*
 * Implements IRpcServerDetectorWrapper by forwarding each delegate setter, with its argument
 * unchanged, to the matching static import in RpcServerDetectorImports. Code written against the
 * interface can therefore be given another implementation in place of the native calls. The class
 * has no fields and adds no checks, logging or error handling, so any exception from the native
 * call reaches the caller as is.
 */
namespace MiteRia.Detector.RPC
{
    public class RpcServerDetectorWrapper: IRpcServerDetectorWrapper
    {
        /// <summary>
        /// Holds no reference to _delegate after the call, so keeping it alive for native callbacks
        /// remains the caller's job.
        /// </summary>
        public void SetDetGetApiVersionDelegate(RpcServerDetectorDelegates.GetApiVersionDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetGetApiVersionDelegate(_delegate);
        }

        public void SetDetGetSupportedDetectorsDelegate(RpcServerDetectorDelegates.GetSupportedDetectorsDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetGetSupportedDetectorsDelegate(_delegate);
        }

        public void SetDetRegisterForDetectorNotificationsDelegate(RpcServerDetectorDelegates.RegisterForDetectorNotificationsDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetRegisterForDetectorNotificationsDelegate(_delegate);
        }

        public void SetDetUnregisterForDetectorNotificationsDelegate(RpcServerDetectorDelegates.UnregisterForDetectorNotificationsDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetUnregisterForDetectorNotificationsDelegate(_delegate);
        }

        public void SetDetGetNotificationDataAsyncDelegate(RpcServerDetectorDelegates.GetNotificationDataAsyncDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetGetNotificationDataAsyncDelegate(_delegate);
        }

        public void SetDetCancelGetNotificationDataAsyncDelegate(RpcServerDetectorDelegates.CancelGetNotificationDataAsyncDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetCancelGetNotificationDataAsyncDelegate(_delegate);
        }

        public void SetDetGetParameterDelegate(RpcServerDetectorDelegates.GetParameterDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetGetParameterDelegate(_delegate);
        }

        public void SetDetSetParameterDelegate(RpcServerDetectorDelegates.SetParameterDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetSetParameterDelegate(_delegate);
        }

        public void SetDetInstantiateDetectorDelegate(RpcServerDetectorDelegates.InstantiateDetectorDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetInstantiateDetectorDelegate(_delegate);
        }

        /// <summary>
        /// As in the other setters, a null _delegate is passed on to native code without a check.
        /// </summary>
        public void SetDetDeinstantiateDetectorDelegate(RpcServerDetectorDelegates.DeinstantiateDetectorDelegate _delegate)
        {
            RpcServerDetectorImports.SetDetDeinstantiateDetectorDelegate(_delegate);
        }
    }
}
