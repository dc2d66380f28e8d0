/*
 * Server side of the meeting transcription RPC. Each setter installs the delegate that serves one
 * call, matching the proxy's GetApiVersion, Initialize, GetTranscriptionDataAsync,
 * CancelGetTranscriptionDataAsync and Feed.
 */
namespace MiteRia.MeetingTranscription.RPC
{
    public interface IRpcServerMtWrapper
    {
        void SetMtGetApiVersionDelegate(RpcServerMtDelegates.GetApiVersionDelegate _delegate);
        void SetMtInitializeDelegate(RpcServerMtDelegates.InitializeDelegate _delegate);
        void SetMtGetTranscriptionDataAsyncDelegate(RpcServerMtDelegates.GetTranscriptionDataAsyncDelegate _delegate);
        void SetMtCancelGetTranscriptionDataAsyncDelegate(RpcServerMtDelegates.CancelGetTranscriptionDataAsyncDelegate _delegate);
        void SetMtFeedDelegate(RpcServerMtDelegates.FeedDelegate _delegate);
    }    
}
