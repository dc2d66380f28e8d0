/*
 * Wraps a native preprocessing instance whose handle is created in the constructor and passed to
 * every PpDllMethods call. Each per-instance method hands the native side the pointer held in a
 * caller-supplied ManagedMemoryRegion, and it casts the native integer result to
 * IntelSstPpErrorCodes. Most methods run DefaultExceptionHandler and then rethrow, while Reset and
 * Release go through CatchDllException instead. Dispose releases the handle once.
 */
using MiteRia.DataTypes;
using MiteRia.DataTypes.Preprocessing;
using System;

namespace MiteRia.ControlModuleWrapper
{
    public class PpDllClientWrapper : IPpDllClientWrapper, IDisposable
    {
        #region Fields

        private PpDllClientSafeHandle m_ppDllHandle;

        private bool m_disposed;

        #endregion

        public PpDllClientWrapper(string _ppDllPath)
        {
            // The native instance is created immediately, and no file existence check is made
            // first.
            m_ppDllHandle = ControlModuleException.CatchDllException(()=>PpDllMethods.CreateInstance(_ppDllPath), null);
            m_disposed = false;
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    m_ppDllHandle?.Dispose();
                    m_ppDllHandle = null;
                }

                m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }

        public IntelSstPpErrorCodes IntelSstPreProcGetSize(IntelSstBasicConfigurationWrapper _configuration, out int _memorySize)
        {
            try
            {
                // Get() is copied into a local because the native call takes the configuration by
                // ref, which needs a variable.
                var conf = _configuration.Get();
                return (IntelSstPpErrorCodes)
                    PpDllMethods.IntelSstPreProcGetSize(m_ppDllHandle, ref conf, out _memorySize);
            }
            catch (Exception e)
            {
                // The handler runs first, and then the bare throw rethrows the original exception
                // with its stack trace intact.
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }
        public IntelSstPpErrorCodes IntelSstPreProcInitialize(ManagedMemoryRegion _instanceMemory, IntelSstBasicConfigurationWrapper _configuration, ref ICLogger _logger)
        {
            try
            {
                var conf = _configuration.Get();
                return (IntelSstPpErrorCodes)
                    PpDllMethods.IntelSstPreProcInitialize(m_ppDllHandle, ref _instanceMemory.Memory.Data, ref conf, ref _logger);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public IntelSstPpErrorCodes IntelSstPreProcSetConfig(ManagedMemoryRegion _instanceMemory, byte[] _configBlob)
        {
            try
            {
                // The config blob is copied into its own unmanaged region so that its pointer and
                // byte size can be passed.
                var configBlobMr = new ManagedMemoryRegion(_configBlob);
                return (IntelSstPpErrorCodes)
                    PpDllMethods.IntelSstPreProcSetConfig(m_ppDllHandle, _instanceMemory.Memory.Data, configBlobMr.Memory.Data, configBlobMr.Memory.Size);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public IntelSstPpErrorCodes IntelSstPreProcGetLatency(ManagedMemoryRegion _instanceMemory, out int _msLatency)
        {
            try
            {
                return (IntelSstPpErrorCodes)
                    PpDllMethods.IntelSstPreProcGetLatency(m_ppDllHandle, _instanceMemory.Memory.Data, out _msLatency);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public IntelSstPpErrorCodes IntelSstPreProcProcess(ManagedMemoryRegion _instanceMemory, IntelSstInput _input, IntPtr _outputBuffer)
        {
            try
            {
                return (IntelSstPpErrorCodes)
                    PpDllMethods.IntelSstPreProcProcess(m_ppDllHandle, _instanceMemory.Memory.Data, ref _input, _outputBuffer);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public IntelSstPpErrorCodes IntelSstPreProcBurstProcess(ManagedMemoryRegion _instanceMemory, IntelSstBurstInput _input, IntPtr _outputBuffer)
        {
            try
            {
                return (IntelSstPpErrorCodes)
                    PpDllMethods.IntelSstPreProcBurstProcess(m_ppDllHandle, _instanceMemory.Memory.Data, ref _input, _outputBuffer);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }
        public IntelSstPpErrorCodes IntelSstPreProcReset(ManagedMemoryRegion _instanceMemory)
        {
            // Exceptions are routed through CatchDllException here instead of the try/catch used
            // above.
            return (IntelSstPpErrorCodes)ControlModuleException.CatchDllException(() =>
                PpDllMethods.IntelSstPreProcReset(m_ppDllHandle, _instanceMemory.Memory.Data), null
            );
        }

        public IntelSstPpErrorCodes IntelSstPreProcRelease(ManagedMemoryRegion _instanceMemory)
        {
            return (IntelSstPpErrorCodes)ControlModuleException.CatchDllException(() =>
                PpDllMethods.IntelSstPreProcRelease(m_ppDllHandle, _instanceMemory.Memory.Data), null
            );
        }
    }
}
