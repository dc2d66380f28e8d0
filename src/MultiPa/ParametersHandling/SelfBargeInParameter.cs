/*
 * Maps the calling app's self barge-in support flag in the WoV configuration to and from a byte
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.MultiPa.ParametersHandling
{
    /// <summary>
    /// Self barge-in support travels as Marshal.SizeOf&lt;bool&gt;, four bytes; Get writes the one
    /// byte of BitConverter.GetBytes(bool) into them and Set reads the first.
    /// </summary>
    public class SelfBargeInParameter : MultiPaParameterHandler
    {
        public SelfBargeInParameter()
            : base(MultiPaSetupParameter.SelfBargeInSupport, (uint) Marshal.SizeOf<bool>())
        {
        }

        protected override MultiPaSetupErrorCodes GetMethod(IWovConfiguration _wovConfig, Guid _appGuid, ref byte[] _parameterValue,
            ref uint _parameterSize, uint _reserved)
        {
            bool data;
            // The call's return value is ignored, so whatever value comes back in data is written
            // out.
            _wovConfig.GetSelfBargeInSupport(_appGuid, out data);
            byte[] tmpBuffer = BitConverter.GetBytes(data);
            // Only one byte is copied; the other three bytes of the buffer keep whatever the
            // caller put there.
            Array.Copy(tmpBuffer, _parameterValue, tmpBuffer.Length);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        protected override MultiPaSetupErrorCodes SetMethod(IWovConfiguration _wovConfig, Guid _appGuid, byte[] _parameterValue,
            bool _nonVolatile, uint _reserved)
        {
            // Any nonzero first byte means true, and bytes 1 to 3 are ignored. The configuration's
            // result code is passed back.
            bool data = BitConverter.ToBoolean(_parameterValue, 0);
            return _wovConfig.SetSelfBargeInSupport(_appGuid, data);
        }
    }
}
