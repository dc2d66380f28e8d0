using System;
using System.Runtime.InteropServices;

namespace MiteRia
{
    // This structure is matching structure from intel_audio ksmedia.h
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("0D736644-54F0-4A78-A409-6DD7EC2CDD55")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct INTEL_AUDIO_KSAUDIO_MICROPHONE_COORDINATES
    {
         public UInt16      usType;                      /* micType               */
         public short       wXCoord;                     /* x coord of the mic    */
         public short       wYCoord;                     /* y coord of the mic    */
         public short       wZCoord;                     /* z coord of the mic    */
         public short       wVerticalAngle;              /* phi sugnal arrival    */
         public short       wHorizontalAngle;            /* theta signal arrival  */
    }

    // This structure is matching structure from intel_audio ksmedia.h
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("A5273E68-0917-4093-B5E3-910D65D48697")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public struct INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY
    {
        public UInt16      usVersion;                      /* mic array version */
        public UInt16      usMicArrayType;                 /* mic array type    */
        public short       wVerticalAngleBegin;            /* vertical angle begin   */
        public short       wVerticalAngleEnd;              /* vertical angle end     */
        public short       wHorizontalAngleBegin;          /* horizontal angle begin */
        public short       wHorizontalAngleEnd;            /* horizontal angle end   */
        public UInt16      usFrequencyBandLo;              /* low freqiency band */
        public UInt16      usFrequencyBandHi;              /* high frequncy band*/
        public UInt16      usNumberOfMicrophones;          /* number of mics */
         /// <summary>
         /// Exactly 8 coordinate entries are marshalled inline, whatever usNumberOfMicrophones
         /// says; the managed array must hold 8 elements when passed by ref.
         /// </summary>
         [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]       
        public INTEL_AUDIO_KSAUDIO_MICROPHONE_COORDINATES[]  KsMicCoord;          /* microphones */
    }



    // This structure and the following interface are matching structures and interface from intel_audio client.idl
    /* nuance wovStreamType */
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    [Guid("993B075C-762C-425E-9FFD-B70B0BD49ECF")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public struct RestartableStream
    {
        /// <summary>
        /// I1 marshals each bool as a single byte to match the native boolean; the default would be
        /// 4 bytes and would shift every later field.
        /// </summary>
        [MarshalAsAttribute(UnmanagedType.I1)]  //boolean
        public bool IsPreproccesed;
        [MarshalAsAttribute(UnmanagedType.I1)]  //boolean
        public bool UsesPpDll;
        public DataTypes.eIntcSpeechMode StreamSpeechMode;
    };    

    [System.Runtime.InteropServices.ComVisible(true)]
    [Guid("3EF8AF1B-FE36-4521-B8A3-78BA6714BC84")]
    public interface IIntelClientProxy
    {
        /// <summary>
        /// PreserveSig returns the native result code as UInt32 instead of turning a failure into
        /// an exception, so callers must check the value themselves.
        /// </summary>
        [PreserveSig]
        UInt32 CPQuery(
            [MarshalAs(UnmanagedType.LPStruct)] Guid _applicationGuid,
            UInt32 _callerPid,
            out string _preprocessingVendor, //nuance / dsp / ddp
            out bool _dspPreprocessingAvailable, //true/ false
            out bool _dinglessModeAvailable, //true/ false
            out bool _csWupDetectionAvailable,
            out UInt32 _micArrayChannels,
            out UInt32 _loopbackChannels,
            out UInt32 _defaultPreprocessingValue,
            out UInt32 _ksMicCoordArrayLen
            );

        [PreserveSig]
        UInt32 CPMicArrayQuery(
            UInt32 _callerPid,
            ref INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _micArrayGeometry
            );

        /// <summary>
        /// _callerPid identifies the client's stream, and the later calls use that same PID to
        /// address it.
        /// </summary>
        [PreserveSig]
        UInt32 CPCreateStream(
            UInt32 _callerPid,
            string _sharedMemoryName,
            UInt32 _wovMode,
            UInt32 _streamType
            );

        [PreserveSig]
        UInt32 CPDestroyStream(
            UInt32 _callerPid
            );
        
        [PreserveSig]
        UInt32 CPStart(
            UInt32 _callerPid
            );

        /// <summary>
        /// _arm is a bool with default marshalling, which passes 4 bytes to native code.
        /// </summary>
        [PreserveSig]
        UInt32 CPStop(
            UInt32 _callerPid,
            bool _arm
            );

        [PreserveSig]
        UInt32 CPEventQuery(
            UInt32 _callerPid,
            out UInt32 _onsetBufferFrames,
            out UInt32 _phraseFrames,
            out UInt32 _bufferWarningFlags,
            out UInt16 _keyPhraseId,
            out Int16 _svScore,
            out Int16 _kpdScore
            );
    }

}
