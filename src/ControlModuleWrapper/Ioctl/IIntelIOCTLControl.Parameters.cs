using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.Ioctl
{
    /// <summary>
    /// All parameter calls return an NTSTATUS, with 0 meaning success. They throw
    /// IoctlControlException by default; pass false for _throwOnError to get the status code
    /// instead.
    /// </summary>
    public partial interface IIntelIOCTLControl : IDisposable
    {
        IoctlControlType Type { get; }
        /// <summary>
        /// Function reads DWORD data using constructed parameter id with feature id and tiny parameter id
        /// </summary>
        /// <param name="_feature">feature id to which ioctl call should be sent</param>
        /// <param name="_parameterId">tiny parameter id which extended in construction of parameter id argument</param>
        /// <param name="_parameterData">tmemory pointer for write operation</param>
        /// <param name="_throwOnError">if true throws on exception IoctlControlException else errors are mapped to messages</param>
        /// <returns>function returns 0 for success and proper NTSTATUS in error case</returns>
        uint GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData, bool _throwOnError = true);

        /// <summary>
        /// Function set DWORD data using constructed parameter id with feature id and tiny parameter id
        /// </summary>
        /// <param name="_feature">feature id to which ioctl call should be sent</param>
        /// <param name="_parameterId">tiny parameter id which extended in construction of parameter id argument</param>
        /// <param name="_parameterData">operation data container</param>
        /// <param name="_setAsDefault">flag for set as default command</param>
        /// <param name="_throwOnError">if true throws on exception IoctlControlException else errors are mapped to messages</param>
        /// <returns>function returns 0 for success and proper NTSTATUS in error case</returns>
        uint SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault, bool _throwOnError = true);

        /// <summary>
        /// Function reads data using constructed parameter id with feature id and parameter id
        /// </summary>
        /// <param name="_feature">feature id to which ioctl call should be sent</param>
        /// <param name="_parameterId">parameter id which combined with feature id creates full parameter id</param>
        /// <param name="_data">memory pointer for write operation</param>
        /// <param name="_bytesReturned">number of bytes returned after call</param>
        /// <param name="_throwOnError">if true throws on exception IoctlControlException else errors are mapped to messages</param>
        /// <returns>function returns 0 for success and proper NTSTATUS in error case</returns>
        uint GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned, bool _throwOnError = true);

        /// <summary>
        /// Function set data using constructed parameter id with feature id and parameter id
        /// </summary>
        /// <param name="_feature">feature id to which ioctl call should be sent</param>
        /// <param name="_parameterId">parameter id which combined with feature id creates full parameter id</param>
        /// <param name="_data">operation data container</param>
        /// <param name="_throwOnError">if true throws on exception IoctlControlException else errors are mapped to messages</param>
        /// <returns>function returns 0 for success and proper NTSTATUS in error case</returns>
        uint SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] _data, bool _throwOnError = true);

        /// <summary>
        /// Function read parameter using ioctl code new microsoft for read operations beceuse we cannot do Get<>Param
        /// </summary>
        /// <param name="_ioctlCode">specific ioctl code called from microsoft api</param>
        /// <param name="_featureId">feature id to which ioctl call should be sent</param>
        /// <param name="_data">operation data container</param>
        /// <param name="_throwOnError">if true throws on exception IoctlControlException else errors are mapped to messages</param>
        /// <returns>NTSTATUS result of ioctl operation</returns>
        uint GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data, bool _throwOnError = true);

        /// <summary>
        /// Function get private device path needed to open ioctl control 
        /// </summary>
        /// <returns>path name</returns>
        string GetDevicePath();
  
    }
}
