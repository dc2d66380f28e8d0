using System;
using MiteRia.DataTypes;
using MiteRia.Controllers.StreamAndNotifications;
using System.Threading;
using CalrinoAudioTypes;

namespace MiteRia.Controllers
{
    /// <summary>
    /// Reads the driver's WoV notifications and the stream that follows a detection, and tells
    /// subscribers about detections, new data and errors.
    /// </summary>
    public interface IStreamAndNotificationReader : IDisposable
    {
        event EventHandler StreamingStarted;
        event EventHandler StreamingStopped;
        event EventHandler<CortanaEventArgs> CortanaStatusChanged;
        event EventHandler<BufferMetadata> OnPreprocessingDataReady;
        event EventHandler<DetectionEventArgs> OnKpDetectionEvent;
        event EventHandler<CalrinoAudioTypes.eAudioErrorCodes> OnErrorEvent;
        bool IsReaderThreadAlive { get; }
        bool CallScriptOnWup {get; set; }
        bool AreNotificationsEnabled { get; }
        /// <summary>
        /// A stream is created only once notifications are enabled and while none exists.
        /// </summary>
        CalrinoAudioTypes.eAudioErrorCodes CreateStream(
            uint _channelsCount,
            eIntcSpeechMode _streamMode,
            bool _enablePreprocessing);
        CalrinoAudioTypes.eAudioErrorCodes Start ();
        CalrinoAudioTypes.eAudioErrorCodes StopStream ();
        void SetWOVNotifications(bool _enable);
        void ResetStreamNotifications();
        void DestroyStream();
    }
}
