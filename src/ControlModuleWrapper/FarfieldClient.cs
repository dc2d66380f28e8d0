/*
 * Wraps a native client instance created through ControlModule.dll. LoadFfDll checks that the file
 * exists and stores the returned handle in m_handle, which every later call passes to the native
 * side. The configuration methods copy byte arrays into ManagedMemoryRegion buffers and hand over
 * each buffer's pointer and byte size. Verify reuses one unmanaged status buffer, created in the
 * constructor, which the native side fills on each call. Dispose releases both the native handle
 * and that buffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using MiteRia.ControlModuleWrapper.Farfield;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper
{
    public class FarfieldClient : IFarfieldClient, IDisposable
    {
        private DvVerifyStatus m_status;
        /// <summary>
        /// Unmanaged copy of m_status, created once and reused by every Verify call as the native
        /// output buffer.
        /// </summary>
        private PtrToStructSafeHandle<DvVerifyStatus> m_statusPtr;
        /// <summary>
        /// Byte size of DvVerifyStatus, passed to the native Verify as the output buffer capacity.
        /// </summary>
        private readonly ulong m_statusLength;

        private bool m_disposed;

        /// <summary>
        /// Stays null until LoadFfDll succeeds, so the other methods pass a null handle if called
        /// earlier.
        /// </summary>
        private FarfieldClientSafeHandle m_handle;
        public FarfieldClient()
        {
            m_status = new DvVerifyStatus();
            m_statusPtr = new PtrToStructSafeHandle<DvVerifyStatus>(m_status);
            m_statusLength = (ulong)Marshal.SizeOf(typeof(DvVerifyStatus));

            m_disposed = false;
        }

        
        /// <summary>
        /// The m_disposed guard makes repeated Dispose calls no-ops, and managed handles are
        /// released only when _disposing is true.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    m_handle?.Dispose();
                    m_handle = null;

                    m_statusPtr?.Dispose();
                    m_statusPtr = null;
                }

                m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        public void LoadFfDll(string _dllName)
        {
            // Checking first gives a FileNotFoundException that names the path, before any native
            // call is made.
            if (!File.Exists(_dllName))
            {
                throw new FileNotFoundException($"Farfield client dll could not be found at given location: {_dllName}");
            }

            m_handle = ControlModuleException.CatchDllException(() => (FarfieldClientMethods.CreateInstance(_dllName)), null);
        }

        public void Reset()
        {
            FarfieldClientMethods.Reset(m_handle);
        }

        public ulong UpdatePpConfiguration(DvPpConfig _config, byte[] _blob = null)
        {
            // The serialized config comes first and the optional blob is appended after it; for
            // example, 40 config bytes plus a 10-byte blob give a 50-byte buffer whose size is
            // passed as 50.
            var toConvert = new List<byte>(_config.ToByteArray());
            if (_blob != null)
            {
                toConvert.AddRange(_blob);
            }
            var config = new ManagedMemoryRegion(toConvert.ToArray());

            return ControlModuleException.CatchDllException(() =>
                FarfieldClientMethods.UpdatePpConfiguration(m_handle, config.Memory.Data, config.Memory.Size), null);
        }

        public ulong UpdateWovConfiguration(byte[] _configuration)
        {
            var config = new ManagedMemoryRegion(_configuration);
            // Unlike UpdatePpConfiguration, this call is not wrapped in CatchDllException, so
            // native exceptions propagate directly.
            return FarfieldClientMethods.UpdateWovConfiguration(m_handle, config.Memory.Data, config.Memory.Size);
        }

        public ulong Verify(byte[] _dataIn, ref DvVerifyStatus _verifyStatus)
        {
            // Returned unchanged, with _verifyStatus left as the caller passed it, when the status
            // buffer handle is invalid.
            const ulong dvStatusError = 0xffff;
            ulong result = dvStatusError;
            var dataInManaged = new ManagedMemoryRegion(_dataIn);

            if (!m_statusPtr.IsInvalid)
            {
                ulong bytesReturned = 0;

                result = FarfieldClientMethods.Verify(m_handle,
                    dataInManaged.Memory.Data, dataInManaged.Memory.Size,
                    m_statusPtr.DangerousGetHandle(), m_statusLength, ref bytesReturned);

                // Reads the struct back from the unmanaged buffer after the native call, so the
                // caller gets what the native side wrote.
                _verifyStatus = (DvVerifyStatus)Marshal.PtrToStructure(m_statusPtr.DangerousGetHandle(), typeof(DvVerifyStatus));
            }

            return result;
        }

        public ulong UpdateReferenceWovConfiguration(byte[] _configurationData)
        {
            var config = new ManagedMemoryRegion(_configurationData);
            return FarfieldClientMethods.UpdateReferenceWovConfiguration(m_handle, config.Memory.Data, config.Memory.Size);
        }
    }
}
