/*
 * Contract for reading and writing driver parameters through IOCTL calls on a safe handle,
 * addressed by feature and parameter id. Tiny parameters travel as one uint, and big or struct
 * parameters travel as byte arrays.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper
{
    public interface IIntelIOCTLControl
    {
        IntelIOCTLSafeHandle Handle { get; }

        void GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData);
        void SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault);
        void GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned);
        void SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] _data);
        void GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data);
    }
}
