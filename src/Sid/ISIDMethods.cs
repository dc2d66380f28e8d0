/*
 * Declares two speaker identification contracts: a low-level one whose calls pass engine instance
 * handles and return status codes, and a wrapper whose calls return bool and take no instance
 * handle.
 */
using MiteRia.ControlModuleWrapper;
using System;
using static MiteRia.Sid.SidTypes;

namespace MiteRia.Sid
{
    public interface ISidMethods : IDisposable
    {
        IntPtr SpeakerIdentificationGetVendorId();

        void GetSpeakerIdentificationApiVersion(ref uint _major, ref uint _minor);

        IntPtr SpeakerIdentificationGetBuildVersion();

        bool SpeakerIdentificationAudioSupported(SidAudioFormatCapabilities _audioFormatCapabilities);

        /// <summary>
        /// Fills _instance by ref with the engine handle that Identify and ReleaseEngine later
        /// take.
        /// </summary>
        SidStatusCode SpeakerIdentificationAllocateEngine(ref SidAudioFormatCapabilities _audioFormatCapabilities, ref SidConfigBufferView _config, AsLoggerSafeHandle _logger, ref IntPtr _instance);

        SidStatusCode SpeakerIdentificationReleaseEngine(ref IntPtr _instance);

        SidStatusCode SpeakerIdentificationIdentify(IntPtr _instance, ref SidAudioBufferView _audioBuffer, ref SidResult _speakerId);
    }

    public interface ISidMethodsWrapper : IDisposable
    {
        /// <summary>
        /// Unlike the low-level allocate, this takes only capabilities, with no config, logger or
        /// handle.
        /// </summary>
        bool AllocateEngine(ref SidAudioFormatCapabilities _capabilities);

        bool AudioSupported(SidAudioFormatCapabilities _audioFormatCapabilities, ref bool _isAudioSupported);

        bool Identify(ref SidAudioBufferView _audioBuffer, ref SidResult _speakerId);
    }
}
