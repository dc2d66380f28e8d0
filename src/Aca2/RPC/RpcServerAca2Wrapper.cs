/*
 * Exposes the static RpcServer.dll imports as instance methods of IRpcServerAca2Wrapper. Code that
 * takes the interface can therefore be given another implementation without calling into the
 * native library.
 */
using static MiteRia.Aca2.RPC.RpcServerAcaDelegates;

namespace MiteRia.Aca2.RPC
{
    public class RpcServerAca2Wrapper : IRpcServerAca2Wrapper
    {
        /// <summary>
        /// Each method passes its delegate straight to the matching import, with no checks and no
        /// stored state.
        /// </summary>
        public void SetGetAca2ApiVersionDelegate(GetAca2ApiVersionDelegate _delegate) => RpcServerAca2Imports.SetGetAca2ApiVersionDelegate(_delegate);
        public void SetGetAca2CapabilitiesDelegate(GetAca2CapabilitiesDelegate _delegate) => RpcServerAca2Imports.SetGetAca2CapabilitiesDelegate(_delegate);
        public void SetGetAca2DetectorToNameMapDelegate(GetAca2DetectorToNameMapDelegate _delegate) => RpcServerAca2Imports.SetGetAca2DetectorToNameMapDelegate(_delegate);
        public void SetGetAca2NotificationAsyncDelegate(GetAca2NotificationAsyncDelegate _delegate) => RpcServerAca2Imports.SetGetAca2NotificationAsyncDelegate(_delegate);
        public void SetCancelAca2NotificationAsyncDelegate(CancelAca2NotificationAsyncDelegate _delegate) => RpcServerAca2Imports.SetCancelAca2NotificationAsyncDelegate(_delegate);
        public void SetStartAca2SoundDetectDelegate(StartAca2SoundDetectDelegate _delegate) => RpcServerAca2Imports.SetStartAca2SoundDetectDelegate(_delegate);
        public void SetStopAca2SoundDetectDelegate(StopAca2SoundDetectDelegate _delegate) => RpcServerAca2Imports.SetStopAca2SoundDetectDelegate(_delegate);
        public void SetDisconnectAca2ClientDelegate(DisconnectAca2ClientDelegate _delegate) => RpcServerAca2Imports.SetDisconnectAca2ClientDelegate(_delegate);
    }
}
