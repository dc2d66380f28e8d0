/*
 * Connects the RPC proxy base to the meeting transcription controller. Each Impl override forwards
 * its arguments to the matching IMtController call and returns that status unchanged, while the
 * API version is answered locally.
 */
using System;

namespace MiteRia.MeetingTranscription.RPC
{
    public class RpcMtProxy : RpcMtProxyBase
    {
        private IMtController m_mtController;
        /// <summary>
        /// GetApiVersionImpl reports these as 1.0 and always succeeds.
        /// </summary>
        private const uint ApiVersionMajor = 1;
        private const uint ApiVersionMinor = 0;

        public RpcMtProxy(IMtController _mtController, IRpcServerMtWrapper _rpcServerMtWrapper) : base(_rpcServerMtWrapper)
        {
            m_mtController = _mtController;
        }

        protected override CALRINO_MTAPI_STATUS GetApiVersionImpl(ref uint _major, ref uint _minor)
        {
            _major = ApiVersionMajor;
            _minor = ApiVersionMinor;

            return CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_SUCCESS;
        }

        protected override CALRINO_MTAPI_STATUS InitializeImpl(CalrinoAudioTypes.WaveFormatEx _audioFormat)
        {
            return m_mtController.Initialize(_audioFormat);
        }

        protected override CALRINO_MTAPI_STATUS GetTranscriptionDataAsyncImpl(ref Calrino_MT_Report _transcriptionReport)
        {
            // Blocks until the controller's composer yields a report or
            // CancelGetTranscriptionDataAsyncImpl releases the wait.
            return m_mtController.GetTranscription(ref _transcriptionReport);
        }

        protected override CALRINO_MTAPI_STATUS CancelGetTranscriptionDataAsyncImpl()
        {
            return m_mtController.CancelGetTranscription();
        }

        protected override CALRINO_MTAPI_STATUS FeedImpl(uint _audioBufferSize, System.IntPtr _audioBuffer)
        {
            return m_mtController.Feed(_audioBufferSize, _audioBuffer);
        }
    }
}
