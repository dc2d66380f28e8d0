/*
 * Instance wrapper that forwards each setter, including null arguments, to the matching static
 * import in RpcServerMtImports. Proxies receive it as IRpcServerMtWrapper through their
 * constructors, so any other implementation of that interface can stand in for the native
 * registration calls.
 */
namespace MiteRia.MeetingTranscription.RPC
{
    public class RpcServerMtWrapper : IRpcServerMtWrapper
    {
        public void SetMtGetApiVersionDelegate(RpcServerMtDelegates.GetApiVersionDelegate _delegate)
        {
            RpcServerMtImports.SetMtGetApiVersionDelegate(_delegate);
        }
        public void SetMtInitializeDelegate(RpcServerMtDelegates.InitializeDelegate _delegate)
        {
            RpcServerMtImports.SetMtInitializeDelegate(_delegate);
        }
        public void SetMtGetTranscriptionDataAsyncDelegate(RpcServerMtDelegates.GetTranscriptionDataAsyncDelegate _delegate)
        {
            RpcServerMtImports.SetMtGetTranscriptionDataAsyncDelegate(_delegate);
        }
        public void SetMtCancelGetTranscriptionDataAsyncDelegate(RpcServerMtDelegates.CancelGetTranscriptionDataAsyncDelegate _delegate)
        {
            RpcServerMtImports.SetMtCancelGetTranscriptionDataAsyncDelegate(_delegate);
        }
        public void SetMtFeedDelegate(RpcServerMtDelegates.FeedDelegate _delegate)
        {
            RpcServerMtImports.SetMtFeedDelegate(_delegate);
        }
    }
}
