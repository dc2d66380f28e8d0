/*
 * Holds P/Invoke entry points in ControlModule.dll. Through them a native client is created for
 * one detector DLL path, detector calls are forwarded on its handle, and the client is released.
 * The int results are raw status codes. IntPtr arguments point to unmanaged buffers that the
 * caller must marshal. Dispose takes a raw IntPtr because it is handed to the safe handle as its
 * release routine.
 */
using System;
using System.Runtime.InteropServices;

using MiteRia.ControlModuleWrapper;

namespace MiteRia.Aca.AcaDetectorDll
{
    public class AcaDetectorDllMethods
    {
        /// <summary>
        /// The marshaler wraps the returned native pointer in AcaDetectorDllSafeHandle.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateAcaDetectorDllClientInstance")]
        public static extern AcaDetectorDllSafeHandle CreateInstance([MarshalAs(UnmanagedType.LPWStr)] string _acaDetectorDllPath);

        [DllImport("ControlModule.dll", EntryPoint = "DisposeAcaDetectorDllClient")]
        public static extern void Dispose(IntPtr _acaDetectorDllHandle);

        /// <summary>
        /// The path here is marshaled as an ANSI string, while CreateInstance takes a wide string.
        /// </summary>
        [DllImport("ControlModule.dll")]
        public static extern int ACADetectorGetCaps(AcaDetectorDllSafeHandle _acaDllHandle, [MarshalAs(UnmanagedType.LPStr)]string _acaIpPath, IntPtr _acaIpSoundsList);

        [DllImport("ControlModule.dll")]
        public static extern int ACADetectorBuildArmingData(AcaDetectorDllSafeHandle _acaDllHandle, Guid _moduleId, IntPtr _acaList, IntPtr _acaConfList);

        [DllImport("ControlModule.dll")]
        public static extern int ACADetectorVerifyDetection(AcaDetectorDllSafeHandle _acaDllHandle, Guid _moduleId, UInt32 _inputBufSize, IntPtr _buf, out UInt64 _startPcValue, out UInt64 _endPcValue, IntPtr _acaDetection);

        [DllImport("ControlModule.dll")]
        public static extern void GetAcaDetectorApiVersion(AcaDetectorDllSafeHandle _acaDllHandle, out UInt32 _major, out UInt32 _minor);

        [DllImport("ControlModule.dll")]
        public static extern void GetLibraryVersion(AcaDetectorDllSafeHandle _acaDllHandle, out UInt32 _major, out UInt32 _minor, out UInt32 _build, out UInt32 _revision);

    }
}
