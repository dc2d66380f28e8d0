/*
 * Declares the ControlModule.dll entry points used by the client wrappers. CreateInstance returns
 * a FarfieldClientSafeHandle, and the other functions take that handle. Functions that receive
 * data take a pointer together with its byte size.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class FarfieldClientMethods
    {
        [DllImport("ControlModule.dll", EntryPoint = "CreateFarfieldDllClientInstance")]
        public static extern FarfieldClientSafeHandle CreateInstance([MarshalAs(UnmanagedType.LPWStr)] string _dllName);

        [DllImport("ControlModule.dll", EntryPoint = "DisposeFarfieldClient")]
        public static extern void Dispose(IntPtr _ffClientPtr);

        [DllImport("ControlModule.dll", EntryPoint = "UpdateWovConfiguration")]
        public static extern ulong UpdateWovConfiguration(FarfieldClientSafeHandle _ffClientPtr, IntPtr _buffer, ulong _size);

        [DllImport("ControlModule.dll", EntryPoint = "UpdateReferenceWovConfiguration")]
        public static extern ulong UpdateReferenceWovConfiguration(FarfieldClientSafeHandle _ffClientPtr, IntPtr _buffer, ulong _size);

        [DllImport("ControlModule.dll", EntryPoint = "UpdatePpConfiguration")]
        public static extern ulong UpdatePpConfiguration(FarfieldClientSafeHandle _ffClientPtr, IntPtr _buffer, ulong _size);

        [DllImport("ControlModule.dll", EntryPoint = "Verify")]
        public static extern ulong Verify(FarfieldClientSafeHandle _ffClientPtr, IntPtr _inputBuffer, ulong _inputBufferSize, 
            IntPtr _outputBuffer, ulong _outputBufferSize, ref ulong _bytesReturned);

        [DllImport("ControlModule.dll", EntryPoint = "Reset")]
        public static extern void Reset(FarfieldClientSafeHandle _ffClientPtr);
    }
}
