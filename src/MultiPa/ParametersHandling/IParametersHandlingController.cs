/*
 * Sets and reads parameters against a given IWovConfiguration. The signatures mirror the proxy's
 * SetParameter and GetParameter but return MultiPaSetupErrorCodes instead of a raw uint.
 */
using MiteRia.DataTypes;
using System;

namespace MiteRia.MultiPa.ParametersHandling
{
    public interface IParametersHandlingController
    {
        MultiPaSetupErrorCodes SetParameter(IWovConfiguration _configuration, Guid _appGuid, uint _parameterId, uint _reserved, bool _nonVolatile, byte[] _parameterValue);
        MultiPaSetupErrorCodes GetParameter(IWovConfiguration _configuration, Guid _appGuid, uint _parameterId, uint _reserved, ref byte[] _parameterValue, ref uint _parameterSize);
    }
}
