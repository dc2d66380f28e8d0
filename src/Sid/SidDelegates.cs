/*
 * Declares the native signatures of the speaker identification library's exports, all with the
 * cdecl calling convention, so SidMethods can turn each exported function pointer into a callable
 * delegate.
 */
using MiteRia.ControlModuleWrapper;
using System;
using System.Runtime.InteropServices;
using static MiteRia.Sid.SidTypes;

namespace MiteRia.Sid
{
    public class SidDelegates
    {
        /// <summary>
        /// Returns a pointer to a native ANSI string, which SidMethodsWrapper reads with
        /// Marshal.PtrToStringAnsi when it logs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr SpeakerIdentificationGetVendorIdDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetSpeakerIdentificationApiVersionDelegate(ref uint _major, ref uint _minor);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr SpeakerIdentificationGetBuildVersionDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SpeakerIdentificationAudioSupportedDelegate(SidAudioFormatCapabilities _audioFormatCapabilities);

        /// <summary>
        /// The engine handle comes back through _instance; the same handle is later passed to
        /// Identify, and to ReleaseEngine by ref.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate SidStatusCode SpeakerIdentificationAllocateEngineDelegate(ref SidAudioFormatCapabilities _audioFormatCapabilities, ref SidConfigBufferView _config, AsLoggerSafeHandle _logger, ref IntPtr _instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate SidStatusCode SpeakerIdentificationReleaseEngineDelegate(ref IntPtr _instance);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate SidStatusCode SpeakerIdentificationIdentifyDelegate(IntPtr _instance, ref SidAudioBufferView _audioBuffer, ref SidResult _speakerId);
    }
}
