/*
 * Declares the callback signatures the RPC server calls and the five imports from RpcServer.dll
 * that register one callback of each kind. Each import marshals its delegate as a native function
 * pointer, so the managed delegate must stay reachable for as long as the server may call it;
 * RpcMtProxyBase keeps its instances in fields for that reason.
 */
namespace MiteRia.MeetingTranscription.RPC
{
    using System;
    using System.Runtime.InteropServices;

    public class RpcServerMtDelegates
    {
        /// <summary>
        /// Parameter types and order must match what the native server expects, since it calls
        /// through these pointers directly.
        /// </summary>
        public delegate CALRINO_MTAPI_STATUS GetApiVersionDelegate(ref uint _major, ref uint _minor);
        public delegate CALRINO_MTAPI_STATUS InitializeDelegate(CalrinoAudioTypes.WaveFormatEx _audioFormat);
        /// <summary>
        /// The report is passed by ref, so the callee writes its result into the caller's
        /// structure.
        /// </summary>
        public delegate CALRINO_MTAPI_STATUS GetTranscriptionDataAsyncDelegate(ref Calrino_MT_Report _transcriptionReport);
        public delegate CALRINO_MTAPI_STATUS CancelGetTranscriptionDataAsyncDelegate();
        public delegate CALRINO_MTAPI_STATUS FeedDelegate(UInt32 _audioBufferSize, IntPtr _audioBuffer);
    }

    public class RpcServerMtImports
    {
        /// <summary>
        /// RpcMtProxyBase.Dispose passes null through these imports to withdraw a registration.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMtGetApiVersionDelegate")]
        public static extern void SetMtGetApiVersionDelegate(
            [MarshalAs(UnmanagedType.FunctionPtr)]
            RpcServerMtDelegates.GetApiVersionDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMtInitializeDelegate")]
        public static extern void SetMtInitializeDelegate(
            [MarshalAs(UnmanagedType.FunctionPtr)]
            RpcServerMtDelegates.InitializeDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMtGetTranscriptionDataAsyncDelegate")]
        public static extern void SetMtGetTranscriptionDataAsyncDelegate(
            [MarshalAs(UnmanagedType.FunctionPtr)]
            RpcServerMtDelegates.GetTranscriptionDataAsyncDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMtCancelGetTranscriptionDataAsyncDelegate")]
        public static extern void SetMtCancelGetTranscriptionDataAsyncDelegate(
            [MarshalAs(UnmanagedType.FunctionPtr)]
            RpcServerMtDelegates.CancelGetTranscriptionDataAsyncDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode, EntryPoint = "SetMtFeedDelegate")]
        public static extern void SetMtFeedDelegate(
            [MarshalAs(UnmanagedType.FunctionPtr)]
            RpcServerMtDelegates.FeedDelegate _delegate);
    }
}
