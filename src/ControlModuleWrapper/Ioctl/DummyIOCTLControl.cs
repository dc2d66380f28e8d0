using MiteRia.DataTypes;
using System;

namespace MiteRia.ControlModuleWrapper.Ioctl
{
    public class DummyIOCTLControl : IIntelIOCTLControl, IDisposable
    {
        public IntelIOCTLSafeHandle m_handle { get; private set; }

        public IoctlControlType Type { get; }

        public DummyIOCTLControl(IoctlControlType _type)
        {
            Type = _type;
            // The name joins the enum value's text with a suffix, for example the member name
            // followed by " Dummy Ioctl Handle". The empty lambda makes releasing this handle do
            // nothing.
            m_handle = new IntelIOCTLSafeHandle(string.Concat(Type, " Dummy Ioctl Handle"), x => { });
        }

        /// <summary>
        /// Nothing is released here; the handle's own release action is empty anyway.
        /// </summary>
        public void Dispose()
        {
        }

        public uint GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned, bool _throwOnError = true)
        {
            // The caller's array is replaced with a zero-length one, and _bytesReturned is left as
            // passed.
            _data = new byte[0];
            return 0;
        }

        public uint GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data, bool _throwOnError = true)
        {
            _data = new byte[0];
            return 0;
        }

        public uint GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData, bool _throwOnError = true)
        {
            _parameterData = 0;
            return 0;
        }

        public uint SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] _data, bool _throwOnError = true)
        {
            return 0;
        }

        public uint SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault,
            bool _throwOnError = true)
        {
            return 0;
        }

        public string GetDevicePath()
        {
            return string.Empty;
        }
    }
}
