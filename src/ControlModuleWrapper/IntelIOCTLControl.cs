/*
 * Forwards feature-parameter reads and writes to the native IOCTL control through IoctlMethods,
 * using one native instance created in the constructor and kept in Handle. Scalar calls pass their
 * values directly. Array calls pin the managed buffer so native code can read or fill it in place,
 * pass its address with its length, and release the pin in finally. Native failures go to
 * ControlModuleException, whose default handler rethrows them with the native error message.
 */
using MiteRia.DataTypes;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class IntelIOCTLControl : IIntelIOCTLControl
    {
        public IntelIOCTLControl()
        {
            // With the default handler a failed creation throws, so a constructed object holds
            // whatever CreateIOCTLControlInstance returned.
            Handle = ControlModuleException.CatchDllException(() => IoctlMethods.CreateInstance());
        }

        public IntelIOCTLSafeHandle Handle { get; private set; }
    
        public void GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData)
        {
            try
            {
                IoctlMethods.GetTinyParameter(Handle, (uint)_feature, _parameterId, ref _parameterData);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
            }
        }

        public void SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault)
        {
            ControlModuleException.CatchDllException(() => IoctlMethods.SetTinyParameter(Handle, (uint)_feature, _parameterId, _parameterData, _setAsDefault));
        }

        public void GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned)
        {
            GCHandle gcHandle = new GCHandle();
            
            try
            {
                // Pinning keeps the garbage collector from moving the array while native code
                // works through its address, so the caller must size _data before the call.
                gcHandle = GCHandle.Alloc(_data, GCHandleType.Pinned);
                IntPtr pointerData = gcHandle.AddrOfPinnedObject();
                // Goes in as the buffer capacity in bytes, for example 256 for a 256-byte array,
                // and the native call can overwrite it through the ref.
                _bytesReturned = (ulong)_data.Length;

                IoctlMethods.GetBigParameter(Handle, (uint)_feature, _parameterId, ref pointerData, ref _bytesReturned);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
            }
            finally
            {
                // Releases the pin after the native call, whether or not that call threw.
                gcHandle.Free();
            }
        }

        public void SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] _data)
        {
            GCHandle gcHandle = new GCHandle();

            try
            {
                gcHandle = GCHandle.Alloc(_data, GCHandleType.Pinned);
                IntPtr pointerData = gcHandle.AddrOfPinnedObject();

                // The whole array length is sent, so the native side is given every byte of _data.
                IoctlMethods.SetBigParameter(Handle, (uint)_feature, _parameterId, pointerData, (ulong)_data.Length);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
            }
            finally
            {
                gcHandle.Free();
            }
        }


        public void GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data)
        {
            GCHandle gcHandle = new GCHandle();

            try
            {
                gcHandle = GCHandle.Alloc(_data, GCHandleType.Pinned);
                IntPtr pointerData = gcHandle.AddrOfPinnedObject();

                // Unlike GetBigParameter, the size goes by value as a uint, so no returned byte
                // count reaches the caller.
                IoctlMethods.GetStructParameter(Handle, _ioctlCode, (uint)_featureId, ref pointerData, (uint)_data.Length);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
            }
            finally
            {
                gcHandle.Free();
            }
        }
    }
}
