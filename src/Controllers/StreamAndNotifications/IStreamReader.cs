/*
 * Reads a speech stream. CreateStream sets it up for a channel count and speech mode, OpenStream
 * and Start begin reading, Read consumes data for a position notification, and DestroyStream tears
 * it down. Detection data is stored from a key phrase notification and read back alongside buffer
 * metadata.
 */
using System;
using MiteRia.DataTypes;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.OedNotifications;
using MiteRia.WovNotification;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public interface IStreamReader : IDisposable
    {
        bool CreateStream(uint _channelsCount, eIntcSpeechMode _speechMode);
        void DestroyStream();
        bool OpenStream();
        void Start();
        void Stop();
        bool Read(SpeechPositionNotification _positionNotification);
        bool SetDetectionData(KeyPhraseDetectionNotification _kpdNotification);
        bool GetBufferMetadata(out BufferMetadata _bufferMetadata);
        bool GetDetectionData(out DetectionData _detectionData);
    }
}
