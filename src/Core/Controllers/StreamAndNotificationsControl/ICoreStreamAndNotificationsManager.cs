/*
 * Extends the stream and notifications contract with stream creation and destruction, a liveness
 * check for the reader thread, and streaming start and stop events.
 */
using MiteRia.DataTypes;

namespace MiteRia.Core.Controllers.StreamAndNotificationsControl
{
    public interface ICoreStreamAndNotificationsManager : IStreamAndNotificationsManager
    {
        bool IsReaderThreadAlive{ get; }

        event System.EventHandler StreamingStarted;
        event System.EventHandler StreamingStopped;

        /// <summary>
        /// Takes an audio error code to report; the base interface's OnErrorEvent carries the same
        /// type.
        /// </summary>
        void SignalError(CalrinoAudioTypes.eAudioErrorCodes _errorCode);

        void SignalDefaultEndpointDeviceChanged(KsStatus _deviceConfiguration);

        void ResetStreamNotifications();
        CalrinoAudioTypes.eAudioErrorCodes CreateStream(StreamConfiguration _streamInfo);
        void DestroyStream();
    }
}
