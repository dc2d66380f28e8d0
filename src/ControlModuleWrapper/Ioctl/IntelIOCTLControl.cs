/*
 * Wraps a native IOCTL handle and forwards parameter reads and writes to IoctlMethods, passing the
 * feature enum as a uint. Byte-array calls pin the caller's buffer with GCHandle for the length of
 * the native call and unpin it in finally. Nonzero native codes pass through ValidateErrorCode,
 * which throws when _throwOnError is set and otherwise returns the code. Exceptions raised around
 * native calls go to ControlModuleException.DefaultExceptionHandler; if that returns, the method
 * yields 0 or the code gathered so far. Subclasses only supply the handle and the type.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper.Ioctl
{
    public abstract class IntelIOCTLControl : IIntelIOCTLControl, IDisposable
    {
        /// <summary>
        /// Owned by this instance and released by Dispose(true).
        /// </summary>
        private IntelIOCTLSafeHandle m_handle;

        private bool m_disposedValue;

        public IoctlControlType Type { get; }

        public IntelIOCTLControl(IntelIOCTLSafeHandle _ioctlHandle, IoctlControlType _type)
        {
            m_handle = _ioctlHandle;
            Type = _type;
        }

        /// <summary>
        /// m_disposedValue makes later calls no-ops, so the handle is disposed at most once. With
        /// disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposedValue)
            {
                if (disposing)
                {
                    m_handle.Dispose();
                }
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public uint GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData, bool _throwOnError = true)
        {
            try
            {
                // The native call may update _parameterData through the ref.
                uint errorCode = IoctlMethods.GetTinyParameter(m_handle, (uint)_feature, _parameterId, ref _parameterData);
                return ValidateErrorCode(errorCode, _throwOnError);
            }
            catch (Exception e)
            {
                // The exception ValidateErrorCode throws for a nonzero code is raised inside this
                // try, so it lands here too. If the handler returns, the method returns 0.
                ControlModuleException.DefaultExceptionHandler(e);
            }

            return 0;
        }

        public uint SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault, bool _throwOnError = true)
        {
            // CatchDllException's return value is used as the error code. ValidateErrorCode runs
            // outside any try, so its exception reaches the caller.
            uint errorCode = ControlModuleException.CatchDllException(() =>
                IoctlMethods.SetTinyParameter(m_handle, (uint)_feature, _parameterId, _parameterData, _setAsDefault));
            return ValidateErrorCode(errorCode, _throwOnError);
        }

        public uint GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned, bool _throwOnError = true)
        {
            // The default GCHandle gives finally something to call Free on.
            GCHandle _handle = new GCHandle();
            uint errorCode = 0;
            try
            {
                // Pinning stops the garbage collector from moving the array while native code
                // holds its address.
                _handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
                IntPtr addr = _handle.AddrOfPinnedObject();
                // _bytesReturned starts as the buffer's capacity, and the native call may
                // overwrite it with the count it wrote.
                _bytesReturned = (ulong)_data.Length;
                errorCode = IoctlMethods.GetBigParameter(m_handle, (uint)_feature, _parameterId, ref addr, ref _bytesReturned);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
            }
            finally
            {
                // finally removes the pin on both the success and the exception path.
                _handle.Free();
            }

            // The check runs after the pin is released and outside the try, so a failure exception
            // reaches the caller.
            return ValidateErrorCode(errorCode, _throwOnError);
        }

        public uint SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] _data, bool _throwOnError = true)
        {
            GCHandle _handle = new GCHandle();
            uint errorCode = 0;
            try
            {
                _handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
                IntPtr addr = _handle.AddrOfPinnedObject();
                errorCode = IoctlMethods.SetBigParameter(m_handle, (uint)_feature, _parameterId, addr, (ulong)_data.Length);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
            }
            finally
            {
                _handle.Free();
            }

            return ValidateErrorCode(errorCode, _throwOnError);
        }

        public uint GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data, bool _throwOnError = true)
        {
            GCHandle _handle = new GCHandle();
            uint errorCode = 0;
            try
            {
                _handle = GCHandle.Alloc(_data, GCHandleType.Pinned);
                IntPtr addr = _handle.AddrOfPinnedObject();
                // The IOCTL code comes from the caller, and the buffer length is passed as a uint
                // rather than the ulong used by the big-parameter calls.
                errorCode = IoctlMethods.GetStructParameter(m_handle, _ioctlCode, (uint)_featureId, ref addr, (uint)_data.Length);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
            }
            finally
            {
                _handle.Free();
            }

            return ValidateErrorCode(errorCode, _throwOnError);
        }

        /// <summary>
        /// CallerMemberName fills in the calling method's name, for example "Ioctl GetBigParameter
        /// call failed, error code: 5.". The non-short-circuit &amp; gives the same result as
        /// &amp;&amp; here.
        /// </summary>
        private uint ValidateErrorCode(uint _errorCode, bool _throwOnError, [CallerMemberName] string _callerMemberName = "")
        {
            if ((0 != _errorCode) & _throwOnError)
            {
                throw new Exception($"Ioctl {_callerMemberName} call failed, error code: {_errorCode}.");
            }
            return _errorCode;
        }

        public string GetDevicePath()
        {
            string path = string.Empty;
            try
            {
                IntPtr deviceName = IntPtr.Zero;
                // The native side returns a pointer to a string through the ref, or leaves it
                // zero.
                IoctlMethods.GetDevicePath(m_handle, ref deviceName);

                if (IntPtr.Zero != deviceName)
                {
                    // The string is read in the platform's default character set. The pointer is
                    // then freed with FreeCoTaskMem, so the native side must allocate it with the
                    // COM task allocator.
                    path = Marshal.PtrToStringAuto(deviceName);
                    Marshal.FreeCoTaskMem(deviceName);
                }
                else
                {
                    // When no pointer comes back, the method logs the failure and returns an empty
                    // string.
                    AudioServiceLogger.Instance.LogErrorMessage("Could not get device name.", ServiceLogComponentsMask.AudioService);
                }
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
            }

            return path;
        }
    }
}
