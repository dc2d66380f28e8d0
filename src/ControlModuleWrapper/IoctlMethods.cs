/*
 * Declares the ControlModule.dll P/Invoke entry points for IOCTL control. The Create functions
 * return an IntelIOCTLSafeHandle, which the marshaller builds through its parameterless
 * constructor, so release goes to DisposeIOCTLControl. Every other call takes that handle, and the
 * marshaller keeps it alive for the duration of the call.
 */
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.DataTypes;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class IoctlMethods
    {

        [DllImport("ControlModule.dll", EntryPoint = "CreateIOCTLControlInstance")]
        public static extern IntelIOCTLSafeHandle CreateInstance();

        /// <summary>
        /// Returns the same handle type as CreateInstance, so handles from either entry point are
        /// released by DisposeIOCTLControl.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateLpalInstance")]
        public static extern IntelIOCTLSafeHandle CreateLpalInstance();

        [DllImport("ControlModule.dll", EntryPoint = "CreateHpalInstance")]
        public static extern IntelIOCTLSafeHandle CreateHpalInstance();

        /// <summary>
        /// The native side allocates the path string; the caller frees it with FreeCoTaskMem.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetDevicePath")]
        public static extern void GetDevicePath(IntelIOCTLSafeHandle _ioctlHandle, ref IntPtr _devicePath);

        /// <summary>
        /// Takes a raw IntPtr because IntelIOCTLSafeHandle passes this method as its release
        /// action, which receives an IntPtr.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeIOCTLControl")]
        public static extern void Dispose(IntPtr _ioctlHandle);


        [DllImport("ControlModule.dll", EntryPoint = "GetTinyParameter")]
        public static extern uint GetTinyParameter(IntelIOCTLSafeHandle _ioctlHandle, uint _feature, uint _parameterId, ref uint _parameterData);

        /// <summary>
        /// _setAsDefault is marshalled as a 4-byte Win32 BOOL, the default for bool in P/Invoke.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetTinyParameter")]
        public static extern uint SetTinyParameter(IntelIOCTLSafeHandle _ioctlHandle, uint _feature, uint _parameterId, uint _parameterData, bool _setAsDefault);

        /// <summary>
        /// The buffer pointer and its size both go by reference: the size goes in as the capacity
        /// in bytes, and native code can write back through either one.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetBigParameter")]
        public static extern uint GetBigParameter(IntelIOCTLSafeHandle _ioctlHandle, uint _feature, uint _parameterId, ref IntPtr _dataBlob, ref ulong _dataBlobSize);

        [DllImport("ControlModule.dll", EntryPoint = "SetBigParameter")]
        public static extern uint SetBigParameter(IntelIOCTLSafeHandle _ioctlHandle, uint _feature, uint _parameterId, IntPtr _dataBlob, ulong _dataBlobSize);

        /// <summary>
        /// Here the size goes by value as a uint, unlike the ulong sizes of the Big calls.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetStructParameter")]
        public static extern uint GetStructParameter(IntelIOCTLSafeHandle _ioctlHandle, uint _ioctlCode, uint _featureId, ref IntPtr _data, uint _dataSize);
    }
}
