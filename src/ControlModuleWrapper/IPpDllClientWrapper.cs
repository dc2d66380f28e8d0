/*
 * Disposable contract over a preprocessing library's entry points, where every call returns an
 * IntelSstPpErrorCodes value. GetSize reports through an out Int32 how much instance memory a
 * configuration needs. Every other call operates on a ManagedMemoryRegion that holds that
 * instance.
 */
using System;
using MiteRia.DataTypes;
using MiteRia.DataTypes.Preprocessing;

namespace MiteRia.ControlModuleWrapper
{
public interface IPpDllClientWrapper : IDisposable
{
    IntelSstPpErrorCodes IntelSstPreProcGetSize(IntelSstBasicConfigurationWrapper _configuration, out Int32 _memorySize);
    IntelSstPpErrorCodes IntelSstPreProcInitialize(
        ManagedMemoryRegion _instanceMemory,
        IntelSstBasicConfigurationWrapper _configuration,
        ref ICLogger _logger);

    IntelSstPpErrorCodes IntelSstPreProcSetConfig(ManagedMemoryRegion _instanceMemory, byte[] _configBlob);

    IntelSstPpErrorCodes IntelSstPreProcGetLatency(ManagedMemoryRegion _instanceMemory, out Int32 _msLatency);
    /// <summary>
    /// Both processing calls write output through a raw IntPtr, so the caller owns that buffer and
    /// must keep it valid and large enough for the call.
    /// </summary>
    IntelSstPpErrorCodes IntelSstPreProcProcess(
        ManagedMemoryRegion _instanceMemory,
        IntelSstInput _input,
        IntPtr _outputBuffer);

    IntelSstPpErrorCodes IntelSstPreProcBurstProcess(
        ManagedMemoryRegion _instanceMemory,
        IntelSstBurstInput _input,
        IntPtr _outputBuffer);

    IntelSstPpErrorCodes IntelSstPreProcReset(ManagedMemoryRegion _instanceMemory);
    IntelSstPpErrorCodes IntelSstPreProcRelease(ManagedMemoryRegion _instanceMemory);
}
}
