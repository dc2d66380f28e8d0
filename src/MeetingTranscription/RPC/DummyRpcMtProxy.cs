/*
 * Implements the RPC proxy contract with no transcription behind it. Every operation returns
 * generic failure without using its arguments, and GetApiVersionImpl also reports version 0.0.
 */
namespace MiteRia.MeetingTranscription.RPC
{
    public class DummyRpcMtProxy : RpcMtProxyBase
    {
        public DummyRpcMtProxy(IRpcServerMtWrapper _rpcServerMtWrapper) : base(_rpcServerMtWrapper)
        {
        }

        /// <summary>
        /// Both outputs are zeroed, so the caller never reads leftover values, but the call still
        /// reports failure.
        /// </summary>
        protected override CALRINO_MTAPI_STATUS GetApiVersionImpl(ref uint _major, ref uint _minor)
        {
            _major = 0;
            _minor = 0;

            return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_MTAPI_STATUS InitializeImpl(CalrinoAudioTypes.WaveFormatEx _audioFormat)
        {
            return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_MTAPI_STATUS GetTranscriptionDataAsyncImpl(ref Calrino_MT_Report _transcriptionReport)
        {
            return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_MTAPI_STATUS CancelGetTranscriptionDataAsyncImpl()
        {
            return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
        }

        protected override CALRINO_MTAPI_STATUS FeedImpl(uint _audioBufferSize, System.IntPtr _audioBuffer)
        {
            return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE;
        }
    }
}
