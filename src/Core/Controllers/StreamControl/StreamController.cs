namespace MiteRia.Core.Controllers.StreamControl
{
    using Controllers.DriverControl;
    using Controllers.StreamAndNotificationsControl;
    using MiteRia.DataTypes;
    using IntcAudioTypes = CalrinoAudioTypes;
    using Logger;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Class responsible for controlling audio streams.
    ///
    ///
    /// It's responsible for
    ///     1. Controlling of incoming audio signal and delivering it to the components that processes it.
    /// </summary>
    public sealed class StreamController : Controllers.StreamControl.IStreamController
    {
        private readonly ICoreDriverController m_driverController;
        private readonly ICoreStreamAndNotificationsManager m_streamAndNotificationsManager;
        /// <summary>
        /// Guards creation, running and stopping so stream state changes happen one at a time. The
        /// lock can be re-entered on the same thread, which lets CreateKsStream call RunKsStream.
        /// </summary>
        private readonly object m_syncCalls;
        private volatile bool m_disposed;

        /// <summary>
        /// Informs whether stream has been created.
        /// </summary>
        public bool IsStreamCreated { get; private set; }

        /// <summary>
        /// Stream startup configuration.
        /// </summary>
        public StreamConfiguration StreamStartupConfig { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamController"/> class.
        /// </summary>
        /// <param name="_driverController">Driver controller.</param>
        /// <param name="_streamAndNotifications">Stream and notifications controller.</param>
        public StreamController(ICoreDriverController _driverController, ICoreStreamAndNotificationsManager _streamAndNotifications)
        {
            m_driverController = _driverController;
            m_streamAndNotificationsManager = _streamAndNotifications;
            m_syncCalls = new object();
        }

        /// <summary>
        /// Occurs when KS stream creation is started.
        /// </summary>
        public event EventHandler<StreamConfiguration> OnStreamCreationStart;

        /// <summary>
        /// Occurs when KS stream is created.
        /// </summary>
        public event EventHandler<StreamConfiguration> OnStreamCreated;

        /// <summary>
        /// Occurs when KS stream creation is ended.
        /// </summary>
        public event EventHandler<StreamConfiguration> OnStreamCreationEnd;

        /// <summary>
        /// Occurs when KS stream is stopped.
        /// </summary>
        public event EventHandler OnStreamStopped;

        /// <summary>
        /// Occurrs when request for stopping the stream is received.
        /// The request is sent before the stopping process is initiated.
        /// </summary>
        public event EventHandler OnStopStreamRequest;

        /// <summary>
        /// Disposes StreamController resources.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                if (IsStreamCreated)
                {
                    StopKsStream();
                }

                m_disposed = true;
            }
        }

        /// <summary>
        /// Creates KS stream on the given KS node.
        /// </summary>
        /// <param name="_ksStatus">KS status containing data like node id etc.</param>
        /// <param name="_mode">Registry state.</param>
        /// <returns><see cref="eAudioErrorCodes"/>AUDIO_SUCCESS if successful eErrorAudio		</returns>
        public IntcAudioTypes.eAudioErrorCodes CreateKsStream(KsStatus _ksStatus, eIntcSpeechMode _mode)
        {
            // Overwrites StreamStartupConfig even when creation fails; IsStreamCreated is the
            // reliable indicator of an active stream.
            lock (m_syncCalls)
            {
                var result = IntcAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER;

                try
                {
                    StreamStartupConfig = new StreamConfiguration
                    {
                        StreamInfo = _ksStatus,
                        SpeechMode = _mode
                    };

                    AudioServiceLogger.Instance.LogInfoMessage("Creating ks stream with configuration:\n" + StreamStartupConfig);
                    // Subscribers are notified before the stream manager is asked to create the
                    // stream, so they see the configuration before any driver call.
                    OnStreamCreationStart?.Invoke(this, StreamStartupConfig);
                    result = m_streamAndNotificationsManager.CreateStream(StreamStartupConfig);
                    if (result == IntcAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS)
                    {
                        // Driver order is load pipeline, create, start, and then run; a failure in
                        // any of these lands in the catch with result still AUDIO_SUCCESS.
                        m_driverController.LoadKsPipeline(StreamStartupConfig);
                        m_driverController.CreateKsStream();
                        OnStreamCreated?.Invoke(this, StreamStartupConfig);
                        AudioServiceLogger.Instance.LogInfoMessage("Starting ks stream...");
                        m_driverController.StartKsStream();
                        // In detection mode the stream is started but not set to run; running is
                        // left to a later RunKsStream call.
                        if (_mode != eIntcSpeechMode.IntelSpeechModeDetection)
                        {
                            RunKsStream();
                        }
                    }
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogMessage("An error occurred while trying to create KS stream.\n" + e.Message, EventLogEntryType.Error);
                    // Rollback happens only when the stream manager had already succeeded. A
                    // failure before that point leaves nothing to undo, and the result stays at
                    // its earlier value.
                    if (result == IntcAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS)
                    {
                        m_streamAndNotificationsManager.DestroyStream();
                        m_driverController.StopKsStream();
                        result = IntcAudioTypes.eAudioErrorCodes.AUDIO_ERROR_OTHER;
                    }
                }

                AudioServiceLogger.Instance.LogInfoMessage($"Create ks stream result: {result}.");

                // OnStreamCreationEnd fires only on success, so subscribers to
                // OnStreamCreationStart may see a start with no matching end.
                IsStreamCreated = result == IntcAudioTypes.eAudioErrorCodes.AUDIO_SUCCESS;
                if (IsStreamCreated)
                {
                    OnStreamCreationEnd?.Invoke(this, StreamStartupConfig);
                }

                return result;
            }
        }

        /// <summary>
        /// Sets a KS stream to a run state.
        /// </summary>
        public void RunKsStream()
        {
            try
            {
                lock (m_syncCalls)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Setting KS stream to run state...");
                    m_driverController.RunKsStream();
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to run KS stream.\n" + e.Message, EventLogEntryType.Error);
                throw;
            }
        }

        /// <summary>
        /// Stops a streaming KS object.
        /// </summary>
        public void StopKsStream()
        {
            try
            {
                lock (m_syncCalls)
                {
                    // The stop request event is raised even when no stream exists, so listeners
                    // can react to every stop attempt.
                    OnStopStreamRequest?.Invoke(this, EventArgs.Empty);
                    if (IsStreamCreated)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage("Stopping KS stream.");
                        // Listeners are told the stream stopped before the driver actually stops
                        // it, while it is still marked as created.
                        OnStreamStopped?.Invoke(this, EventArgs.Empty);
                        m_driverController.StopKsStream();
                        IsStreamCreated = false;
                        StreamStartupConfig = default(StreamConfiguration);
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogVerboseMessage("StopKsStream: Ks stream not created.");
                    }
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to stop KS stream.\n" + e.Message, EventLogEntryType.Error);
                // Exceptions are logged and rethrown. When this is reached from Dispose,
                // m_disposed stays false and a later Dispose will try again.
                throw;
            }
        }
    }
}
