/*
 * Lets a server plug in one handler for each noise level detector RPC operation, each typed by a
 * matching delegate in RpcServerNLDDelegates. The nine setters line up with the nine proxy calls,
 * apart from Init.
 */
namespace MiteRia.NoiseLevelDetector.RPC
{
    public interface IRpcServerNLDWrapper
    {
        void SetNLDGetApiVersionDelegate(RpcServerNLDDelegates.GetApiVersionDelegate _delegate);
        /// <summary>
        /// The notification request and its cancellation take separate delegates, so both handlers
        /// must be set for a pending request to be cancellable.
        /// </summary>
        void SetGetNLDNotificationAsyncDelegate(RpcServerNLDDelegates.GetNLDNotificationAsyncDelegate _delegate);
        void SetCancelGetNLDNotificationAsyncDelegate(RpcServerNLDDelegates.CancelGetNLDNotificationAsyncDelegate _delegate);
        void SetRegisterNLDThresholdsDelegate(RpcServerNLDDelegates.RegisterNLDThresholdsDelegate _delegate);
        void SetUnregisterNLDThresholdsDelegate(RpcServerNLDDelegates.UnregisterNLDThresholdsDelegate _delegate);
        void SetGetRegisteredNLDThresholdsDelegate(RpcServerNLDDelegates.GetRegisteredNLDThresholdsDelegate _delegate);
        void SetDisconnectNLDClientDelegate(RpcServerNLDDelegates.DisconnectNLDClientDelegate _delegate);
        void SetRegisterForPeriodicReportsDelegate(RpcServerNLDDelegates.RegisterForPeriodicReportsDelegate _delegate);
        void SetUnregisterPeriodicReportsDelegate(RpcServerNLDDelegates.UnregisterPeriodicReportsDelegate _delegate);
    }
}
