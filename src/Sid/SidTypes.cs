using System;
using System.Runtime.InteropServices;

namespace MiteRia.Sid
{
    /// <summary>
    /// Types shared with the native speaker identification (SID) module; layouts must match it.
    /// </summary>
    public class SidTypes
    {
        public enum SidStatusCode
        {
            SID_SUCCESS = 0,
            SID_FAILURE = 1,
        }

        /// <summary>
        /// Audio the engine is asked to take.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SidAudioFormatCapabilities
        {
            public int AudioSampleRate;
        }

        /// <summary>
        /// The engine configuration: Size bytes at Data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SidConfigBufferView
        {
            public IntPtr Data;
            public uint Size;
        }

        /// <summary>
        /// Audio to identify: Size bytes of float samples at Data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SidAudioBufferView
        {
            public IntPtr Data;
            public uint Size;
        }

        /// <summary>
        /// RecognizedSpeakerId is valid only when SpeakerRecognized is true.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SidResult
        {
            public bool SpeakerRecognized;
            public Guid RecognizedSpeakerId;
        }
    }
}
