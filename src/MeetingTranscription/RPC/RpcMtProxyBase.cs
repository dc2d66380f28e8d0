/*
 * Base for the meeting-transcription RPC proxies: it binds five of its own methods to delegates,
 * hands them to the RPC server wrapper in Init, and withdraws them in Dispose by passing null.
 * Each public API method logs entry and exit around a call to an abstract Impl method, so derived
 * classes supply only the behaviour and the status. Construction registers nothing; the server can
 * reach these methods only once Init has run.
 */
namespace MiteRia.MeetingTranscription.RPC
{
    using MiteRia.Logger;
    using System;

    public abstract class RpcMtProxyBase : IRpcMtProxy
    {
        /// <summary>
        /// Delegate instances are created once and held in fields, so the same objects are
        /// registered each time and stay reachable while the native server holds function pointers
        /// to them.
        /// </summary>
        protected RpcServerMtDelegates.GetApiVersionDelegate m_getApiVersionDelegate;
        protected RpcServerMtDelegates.InitializeDelegate m_initializeDelegate;
        protected RpcServerMtDelegates.GetTranscriptionDataAsyncDelegate m_getTranscriptionDataAsyncDelegate;
        protected RpcServerMtDelegates.CancelGetTranscriptionDataAsyncDelegate m_cancelGetTranscriptionDataAsyncDelegate;
        protected RpcServerMtDelegates.FeedDelegate m_feedDelegate;
        private IRpcServerMtWrapper m_rpcServerMtWrapper;

        public RpcMtProxyBase(IRpcServerMtWrapper _rpcServerMtWrapper)
        {
            m_rpcServerMtWrapper = _rpcServerMtWrapper;

            // The method group conversions bind to this instance, so calls from the server pass
            // through the logging methods below into the derived class's Impl overrides.
            m_getApiVersionDelegate = this.GetApiVersion;
            m_initializeDelegate = this.Initialize;
            m_getTranscriptionDataAsyncDelegate = this.GetTranscriptionDataAsync;
            m_cancelGetTranscriptionDataAsyncDelegate = this.CancelGetTranscriptionDataAsync;
            m_feedDelegate = this.Feed;
        }

        /// <summary>
        /// Registers the five delegates in a fixed order, logging before and after; Init can run
        /// again after Dispose and re-registers the same delegate objects.
        /// </summary>
        public void Init()
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Initializing RPC proxy.", ServiceLogComponentsMask.AudioService);

            m_rpcServerMtWrapper.SetMtGetApiVersionDelegate(m_getApiVersionDelegate);
            m_rpcServerMtWrapper.SetMtInitializeDelegate(m_initializeDelegate);
            m_rpcServerMtWrapper.SetMtGetTranscriptionDataAsyncDelegate(m_getTranscriptionDataAsyncDelegate);
            m_rpcServerMtWrapper.SetMtCancelGetTranscriptionDataAsyncDelegate(m_cancelGetTranscriptionDataAsyncDelegate);
            m_rpcServerMtWrapper.SetMtFeedDelegate(m_feedDelegate);

            AudioServiceLogger.Instance.LogVerboseMessage("RPC proxy initialized.", ServiceLogComponentsMask.AudioService);
        }

        public void Dispose()
        {
            // Each entry point is set to null rather than left pointing at this proxy; the
            // delegate fields themselves are kept.
            m_rpcServerMtWrapper.SetMtGetApiVersionDelegate(null);
            m_rpcServerMtWrapper.SetMtInitializeDelegate(null);
            m_rpcServerMtWrapper.SetMtGetTranscriptionDataAsyncDelegate(null);
            m_rpcServerMtWrapper.SetMtCancelGetTranscriptionDataAsyncDelegate(null);
            m_rpcServerMtWrapper.SetMtFeedDelegate(null);
        }

        //==================================== API FUNCTIONS ====================================

        #region API FUNCTIONS

        public CALRINO_MTAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // _major and _minor go by ref to the Impl, so the exit log shows the values it wrote.
            CALRINO_MTAPI_STATUS status = this.GetApiVersionImpl(ref _major, ref _minor);

            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}, Major: {1}, Minor: {2}.", status, _major, _minor), ServiceLogComponentsMask.AudioService);

            return status;
        }

        public CALRINO_MTAPI_STATUS Initialize(CalrinoAudioTypes.WaveFormatEx _audioFormat)
        {
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Entry. Input format: {0}.", _audioFormat), ServiceLogComponentsMask.AudioService);

            // The Impl's status is returned unchanged; this layer only logs it.
            CALRINO_MTAPI_STATUS status = this.InitializeImpl(_audioFormat);

            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}.", status), ServiceLogComponentsMask.AudioService);

            return status;
        }

        public CALRINO_MTAPI_STATUS GetTranscriptionDataAsync(ref Calrino_MT_Report _transcriptionReport)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // The report is filled in place through the ref parameter.
            CALRINO_MTAPI_STATUS status = this.GetTranscriptionDataAsyncImpl(ref _transcriptionReport);

            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}.", status), ServiceLogComponentsMask.AudioService);

            return status;
        }

        public CALRINO_MTAPI_STATUS CancelGetTranscriptionDataAsync()
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            CALRINO_MTAPI_STATUS status = this.CancelGetTranscriptionDataAsyncImpl();

            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}.", status), ServiceLogComponentsMask.AudioService);

            return status;
        }

        public CALRINO_MTAPI_STATUS Feed(UInt32 _audioBufferSize, IntPtr _audioBuffer)
        {
            // The buffer pointer and size come straight from the server and are forwarded
            // untouched to FeedImpl.
            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Entry, buffer size: {0}, buffer ptr: 0x{1:X}.", _audioBufferSize, _audioBuffer), ServiceLogComponentsMask.AudioService);

            CALRINO_MTAPI_STATUS status = this.FeedImpl(_audioBufferSize, _audioBuffer);

            AudioServiceLogger.Instance.LogVerboseMessage(String.Format("Exit, status: {0}.", status), ServiceLogComponentsMask.AudioService);

            return status;
        }

        #endregion //API FUNCTIONS

        #region ABSTRACT FUNCTIONS

        /// <summary>
        /// Derived classes implement these five methods; each returns the status the server
        /// receives.
        /// </summary>
        protected abstract CALRINO_MTAPI_STATUS GetApiVersionImpl(ref uint _major, ref uint _minor);

        protected abstract CALRINO_MTAPI_STATUS InitializeImpl(CalrinoAudioTypes.WaveFormatEx _audioFormat);

        protected abstract CALRINO_MTAPI_STATUS GetTranscriptionDataAsyncImpl(ref Calrino_MT_Report _transcriptionReport);

        protected abstract CALRINO_MTAPI_STATUS CancelGetTranscriptionDataAsyncImpl();

        protected abstract CALRINO_MTAPI_STATUS FeedImpl(UInt32 _audioBufferSize, IntPtr _audioBuffer);

        #endregion //ABSTRACT FUNCTIONS
    }
}
