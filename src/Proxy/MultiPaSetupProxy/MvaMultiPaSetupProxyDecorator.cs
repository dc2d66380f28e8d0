/*
 * Rejects every setup call with MultiPaErrorCallNotSupportedInMvaMode, except reading the MvaMode
 * parameter.
 */
using MiteRia.DataTypes;
using MiteRia.MultiPa.ParametersHandling;
using MiteRia.MultiPa.WovSessions;
using System;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    public class MvaMultiPaSetupProxyDecorator : NotSupportedMultiPaSetupProxyDecorator
    {
        public MvaMultiPaSetupProxyDecorator(IWovSessionManager _wovSessionManager, IParametersHandlingController _paramsHandling = null) 
            : base(_wovSessionManager, MultiPaSetupErrorCodes.MultiPaErrorCallNotSupportedInMvaMode, _paramsHandling)
        {

        }

        public override uint GetParameter(Guid _appGuid, uint _parameterId, uint _reserved, ref byte[] _parameterValue, ref uint _parameterSize)
        {
            // Only the MvaMode parameter goes through GetParameterBase to the full implementation.
            // Any other parameter goes to the rejecting override in the base class.
            if(_parameterId == (uint)MultiPaSetupParameter.MvaMode)
            {
                return GetParameterBase(_appGuid, _parameterId, _reserved, ref _parameterValue, ref _parameterSize);
            }

            return base.GetParameter(_appGuid, _parameterId, _reserved, ref _parameterValue, ref _parameterSize);
        }
    }
}
