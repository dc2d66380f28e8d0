using System;
using MiteRia.DataTypes;
using System.Threading;
using CalrinoAudioTypes;

namespace MiteRia.Controllers
{
    /// <summary>
    /// Owns the capture stream and notification thread, and raises events for detection,
    /// preprocessed data and errors.
    /// </summary>
    public interface IStreamAndNotificationReader
    {
        event EventHandler StreamingStarted;
        event EventHandler StreamingStoped;
        event EventHandler<StreamingSession.BufferMetadata> OnPreprocessingDataReady;
        event EventHandler<StreamingSession.DetectionData> OnKpDetectionEvent;
        event EventHandler<CalrinoAudioTypes.eAudioErrorCodes> OnErrorEvent;
        event EventHandler<KsStatus> OnEndpointConfigurationMismatchEvent;
        /// <summary>
        /// Signaling ExitEvent asks ThreadRun to leave its loop.
        /// </summary>
        AutoResetEvent ExitEvent { get; }
        bool HasUserCalled { get; set; }
        bool CallScriptOnWup {get; set; }
        bool AreNotificationsEnabled { get; }
        /// <summary>
        /// Returns error codes instead of throwing. CreateStream must succeed before Start.
        /// </summary>
        CalrinoAudioTypes.eAudioErrorCodes CreateStream(
            uint _channelsCount,
            eCalrinoSpeechMode _streamMode,
            bool _enablePreprocessing);
        CalrinoAudioTypes.eAudioErrorCodes Start ();
        CalrinoAudioTypes.eAudioErrorCodes StopStream ();
        void CloseFileHandle();
        void SetWOVNotifications(bool _enable);
        /// <summary>
        /// This is the body of the reader thread. It blocks until ExitEvent is signaled.
        /// </summary>
        void ThreadRun();
        void TryWoVScriptStreamCreationOnDemand();
        void TryWoVScriptStreamKill();
        void CreateWovScriptStream(KsStatus _ksStatus);
        void ResetStreamNotifications();
        /// <summary>
        /// _minorDestroy selects a partial teardown instead of a full one.
        /// </summary>
        void DestroyStream(bool _minorDestroy);
        void Dispose();
        /// <summary>
        /// Raises OnEndpointConfigurationMismatchEvent with the configuration that did not match.
        /// </summary>
        void SignalEndpointConfigurationMismatch(KsStatus _deviceConfiguration);
    }
}
