/*
 * Reads and writes the onset buffer length in the WoV configuration as a four-byte value, with
 * writes tied to the caller's app GUID.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.MultiPa.ParametersHandling
{
    public class OnsetBufferLengthParameter : MultiPaParameterHandler
    {
        public OnsetBufferLengthParameter()
            : base(MultiPaSetupParameter.OnsetBufferLength, (uint) Marshal.SizeOf<uint>())
        {
        }

        protected override MultiPaSetupErrorCodes GetMethod(IWovConfiguration _wovConfig, Guid _appGuid, ref byte[] _parameterValue,
            ref uint _parameterSize, uint _reserved)
        {
            // The copy fits only if GetBytes yields no more than the four bytes the size check
            // guaranteed.
            byte[] tmpBuffer = BitConverter.GetBytes(_wovConfig.GetOnsetBufferLength());
            Array.Copy(tmpBuffer, _parameterValue, tmpBuffer.Length);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        protected override MultiPaSetupErrorCodes SetMethod(IWovConfiguration _wovConfig, Guid _appGuid, byte[] _parameterValue,
            bool _nonVolatile, uint _reserved)
        {
            // Decodes the first four bytes in machine byte order. The configuration's own result
            // code is passed back unchanged.
            uint data = BitConverter.ToUInt32(_parameterValue, 0);
            return _wovConfig.SetOnsetBufferLength(_appGuid, data);
        }
    }
}
