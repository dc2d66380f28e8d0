/*
 * Declares eight setters through which an RPC server receives one delegate per ACA2 operation: API
 * version, capabilities, detector name map, notification wait and cancel, sound detection start
 * and stop, and client disconnect. Each operation's handler is registered by its own setter call.
 */
namespace MiteRia.Aca2.RPC
{
    public interface IRpcServerAca2Wrapper
    {
        void SetGetAca2ApiVersionDelegate(RpcServerAcaDelegates.GetAca2ApiVersionDelegate _delegate);

        void SetGetAca2CapabilitiesDelegate(RpcServerAcaDelegates.GetAca2CapabilitiesDelegate _delegate);

        void SetGetAca2DetectorToNameMapDelegate(RpcServerAcaDelegates.GetAca2DetectorToNameMapDelegate _delegate);

        void SetGetAca2NotificationAsyncDelegate(RpcServerAcaDelegates.GetAca2NotificationAsyncDelegate _delegate);

        void SetCancelAca2NotificationAsyncDelegate(RpcServerAcaDelegates.CancelAca2NotificationAsyncDelegate _delegate);

        void SetStartAca2SoundDetectDelegate(RpcServerAcaDelegates.StartAca2SoundDetectDelegate _delegate);

        void SetStopAca2SoundDetectDelegate(RpcServerAcaDelegates.StopAca2SoundDetectDelegate _delegate);

        void SetDisconnectAca2ClientDelegate(RpcServerAcaDelegates.DisconnectAca2ClientDelegate _delegate);
    }
}
