using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.Ioctl
{
    /// <summary>
    /// Driver control calls return a driver error code where 0 means success. With _throwOnError
    /// set, a nonzero code throws instead of being returned.
    /// </summary>
    public interface IIntelIOCTLControl
    {
        IoctlControlType Type { get; }
        uint GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData, bool _throwOnError = true);
        uint SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault, bool _throwOnError = true);
        uint GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned, bool _throwOnError = true);
        uint SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] data, bool _throwOnError = true);
        uint GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data, bool _throwOnError = true);
        string GetDevicePath();
    }
}
