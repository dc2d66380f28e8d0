/*
 * Exposes the WoV mode as a read-only four-byte value: Get writes the mode's numeric value, and
 * Set always refuses.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.MultiPa.ParametersHandling
{
    public class MvaModeParameter : MultiPaParameterHandler
    {
        public MvaModeParameter()
            : base(MultiPaSetupParameter.MvaMode, (uint) Marshal.SizeOf<uint>())
        {
        }

        protected override MultiPaSetupErrorCodes GetMethod(IWovConfiguration _wovConfig, Guid _appGuid, ref byte[] _parameterValue,
            ref uint _parameterSize, uint _reserved)
        {
            // The mode cast to uint becomes 4 bytes in machine byte order, matching the checked
            // size, so the copy fills the buffer exactly.
            byte[] tmpBuffer = BitConverter.GetBytes((uint) _wovConfig.GetWovMode());
            Array.Copy(tmpBuffer, _parameterValue, tmpBuffer.Length);
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        protected override MultiPaSetupErrorCodes SetMethod(IWovConfiguration _wovConfig, Guid _appGuid, byte[] _parameterValue,
            bool _nonVolatile, uint _reserved)
        {
            AudioServiceLogger.Instance.LogErrorMessage(
                "Set MVA mode parameter is unsupported.",
                ServiceLogComponentsMask.AudioService);

            // Returned for any input that passes the size check; the configuration is never
            // touched.
            return MultiPaSetupErrorCodes.MultiPaErrorCallNotSupportedInMvaMode;
        }
    }
}
