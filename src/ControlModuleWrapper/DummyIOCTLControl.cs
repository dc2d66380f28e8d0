/*
 * Stands in for the IOCTL control without calling into the native module. Getters hand back an
 * empty array or zero, setters discard their input, and the exposed handle is built from a name
 * and a release action that does nothing.
 */
using MiteRia.DataTypes;
using System;

namespace MiteRia.ControlModuleWrapper
{
    public class DummyIOCTLControl : IIntelIOCTLControl
    {
        public IntelIOCTLSafeHandle Handle { get; private set; }

        public DummyIOCTLControl()
        {
            // The empty lambda is the release action, so releasing this handle performs no native
            // cleanup.
            Handle = new IntelIOCTLSafeHandle("Dummy Ioctl Handle", (IntPtr x) => { });
        }

        public void GetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, ref byte[] _data, ref ulong _bytesReturned)
        {
            // Replaces the caller's array rather than filling it, so any buffer the caller sized
            // beforehand is dropped and _bytesReturned is left unchanged.
            _data = new byte[0];
        }

        public void GetStructParameter(uint _ioctlCode, IOCTL_FEATURE _featureId, ref byte[] _data)
        {
            _data = new byte[0];
        }

        public void GetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, ref uint _parameterData)
        {
            _parameterData = 0;
        }

        public void SetBigParameter(IOCTL_FEATURE _feature, uint _parameterId, byte[] _data)
        {

        }

        public void SetTinyParameter(IOCTL_FEATURE _feature, uint _parameterId, uint _parameterData, bool _setAsDefault)
        {

        }
    }
}
