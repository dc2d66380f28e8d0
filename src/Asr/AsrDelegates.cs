/*
 * Declares the managed signatures of the exported functions of a native module that takes audio
 * samples and reports results through a callback. Each one is marked cdecl so the runtime uses
 * that calling convention when AsrMethods binds and calls them.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Asr
{
    public class AsrDelegates
    {
        /// <summary>
        /// The module pointer is passed by ref so the native side can write the handle it creates;
        /// that same variable is later passed to release.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AsrInitializeModuleDelegate(ref IntPtr _asrModule, MeetingTranscription.MeetingTranscriptionAudioFormat _format,
                                                        ControlModuleWrapper.AsLoggerSafeHandle _logger);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AsrReleaseModuleDelegate(ref IntPtr asr_module);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AsrPushDataDelegate(IntPtr _asrModule, IntPtr _buffer , uint _nSamples, uint _speakerId, ulong _firstFrameId);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AsrSetCallbackDelegate(IntPtr _asrModule, AsrTypes.AsrApiResultCallback _callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AsrFlushDelegate(IntPtr _asrModule);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr GetAsrModuleBuildVersionDelegate();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GetAsrModuleApiVersionDelegate(ref UInt32 _major, ref UInt32 _minor);
    }
}
