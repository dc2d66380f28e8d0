/*
 * Declares the ControlModule.dll entry points for a client of a preprocessing library whose path
 * is given at creation. IntelSstPreProcGetSize reports a memory size for a configuration.
 * IntelSstPreProcInitialize writes an instance pointer by reference, and the set-config, latency,
 * process, reset and release calls take that pointer along with the client handle. Each of these
 * returns an int straight from native code.
 */
using MiteRia.DataTypes.Preprocessing;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class PpDllMethods
    {

        /// <summary>
        /// The library path is marshalled as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreatePpDllClientInstance")]
        public static extern PpDllClientSafeHandle CreateInstance([MarshalAs(UnmanagedType.LPWStr)] string _ppDllPath);

        [DllImport("ControlModule.dll", EntryPoint = "DisposePpDllClient")]
        public static extern void Dispose(IntPtr _ppDllClientHandle);


        /// <summary>
        /// The configuration struct goes by reference and the required size comes back through
        /// _memorySize.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcGetSize")]
        public static extern int IntelSstPreProcGetSize(PpDllClientSafeHandle _ppDllHandle, ref IntelSstBasicConfiguration _configuration, out int _memorySize);

        /// <summary>
        /// _instance is ref so native code can write the new instance pointer into it; the
        /// configuration and logger structs also go by reference.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcInitialize")]
        public static extern int IntelSstPreProcInitialize(PpDllClientSafeHandle _ppDllHandle, ref IntPtr _instance, ref IntelSstBasicConfiguration _configuration, ref ICLogger _logger);

        /// <summary>
        /// The config blob is a raw pointer plus its size in bytes, so the caller must keep that
        /// memory valid, for example pinned, for the whole call.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcSetConfig")]
        public static extern int IntelSstPreProcSetConfig(PpDllClientSafeHandle _ppDllHandle, IntPtr _instance, IntPtr _configBlob, uint _blobSize);

        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcGetLatency")]
        public static extern int IntelSstPreProcGetLatency(PpDllClientSafeHandle _ppDllHandle, IntPtr _instance, out int _msLatency);

        /// <summary>
        /// _outputBuffer is a bare pointer passed with no size, so the caller must supply a buffer
        /// large enough for the output.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcProcess")]
        public static extern int IntelSstPreProcProcess(PpDllClientSafeHandle _ppDllHandle, IntPtr _instance, ref IntelSstInput _input, IntPtr _outputBuffer);

        /// <summary>
        /// Same shape as IntelSstPreProcProcess, but it takes the burst input struct.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcBurstProcess")]
        public static extern int IntelSstPreProcBurstProcess(PpDllClientSafeHandle _ppDllHandle, IntPtr _instance, ref IntelSstBurstInput _input, IntPtr _outputBuffer);

        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcReset")]
        public static extern int IntelSstPreProcReset(PpDllClientSafeHandle _ppDllHandle, IntPtr _instance);

        [DllImport("ControlModule.dll", EntryPoint = "IntelSstPreProcRelease")]
        public static extern int IntelSstPreProcRelease(PpDllClientSafeHandle _ppDllHandle, IntPtr _instance);


    }
}
