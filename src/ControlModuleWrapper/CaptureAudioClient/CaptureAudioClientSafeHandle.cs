/*
 * Declares the ControlModule.dll entry points that drive a native capture audio client, plus a
 * safe handle type that owns the client pointer. CreateInstance returns a
 * CaptureAudioClientSafeHandle, and every other stream call takes that handle. Dispose takes the
 * raw pointer instead, so it can serve as the handle's release routine. Each stream operation
 * reports success through a bool return.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper.CaptureAudioClient
{
    internal class CaptureAudioClientMethods
    {
        /// <summary>
        /// The marshaller wraps the returned native pointer in a CaptureAudioClientSafeHandle,
        /// which is why that type needs a public parameterless constructor.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateCaptureAudioClientInstance")]
        public static extern CaptureAudioClientSafeHandle CreateInstance(
            [MarshalAs(UnmanagedType.LPWStr)] string _endpointDeviceId, bool _isSpeechModeSupported, bool _isIntegratedArray);

        /// <summary>
        /// Takes a raw IntPtr rather than the safe handle because this is the routine the handle
        /// itself is given for release.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeCaptureAudioClient")]
        public static extern void Dispose(IntPtr _captureAudioClientHandle);

        [DllImport("ControlModule.dll", EntryPoint = "InitializeCaptureStream")]
        public static extern bool Initialize(CaptureAudioClientSafeHandle _captureClientHandle, CalrinoAudioTypes.WaveFormatEx _streamFormat, IntPtr _bufferEvent);

        /// <summary>
        /// _closestMatch is an in/out pointer; the wrapper passes IntPtr.Zero and reads a structure
        /// from it only when the call leaves it non-zero.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "IsCaptureFormatSupported")]
        public static extern bool IsFormatSupported(CaptureAudioClientSafeHandle _captureClientHandle, 
            DataTypes.AudioClientTypes.AUDCLNT_SHAREMODE _shareMode, CalrinoAudioTypes.WaveFormatEx _format, ref IntPtr _closestMatch);

        [DllImport("ControlModule.dll", EntryPoint = "StartCaptureStream")]
        public static extern bool StartStream(CaptureAudioClientSafeHandle _captureClientHandle);

        [DllImport("ControlModule.dll", EntryPoint = "StopCaptureStream")]
        public static extern bool StopStream(CaptureAudioClientSafeHandle _captureClientHandle);

        [DllImport("ControlModule.dll", EntryPoint = "ResetCaptureStream")]
        public static extern bool ResetStream(CaptureAudioClientSafeHandle _captureClientHandle);

        [DllImport("ControlModule.dll", EntryPoint = "GetNextCapturePacketSize")]
        public static extern bool GetNextPacketSize(CaptureAudioClientSafeHandle _captureClientHandle, out UInt32 _numFramesInNextPacket);

        [DllImport("ControlModule.dll", EntryPoint = "GetCaptureBuffer")]
        public static extern bool GetBuffer(CaptureAudioClientSafeHandle _captureClientHandle, ref IntPtr _buffer, out UInt32 _numFramesToRead, out UInt32 _flags, out UInt64 _devicePosition, out UInt64 _qpcPosition);

        [DllImport("ControlModule.dll", EntryPoint = "ReleaseCaptureBuffer")]
        public static extern bool ReleaseBuffer(CaptureAudioClientSafeHandle _captureClientHandle, UInt32 _numFramesRead);
    }


    /// <summary>
    /// Built with no arguments both by the marshaller and by callers; the base receives a
    /// descriptive label and CaptureAudioClientMethods.Dispose.
    /// </summary>
    public class CaptureAudioClientSafeHandle : ControlModuleSafeHandle
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public CaptureAudioClientSafeHandle() : base("Capture Audio Client", CaptureAudioClientMethods.Dispose) { }

        #endregion
    }
}
