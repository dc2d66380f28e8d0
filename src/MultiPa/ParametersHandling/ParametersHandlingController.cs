/*
 * At construction, asks the factory for a handler for every value of MultiPaSetupParameter and
 * keeps the non-null ones. SetParameter and GetParameter then validate the numeric id, look up the
 * handler and delegate to its Set or Get. The _reserved argument is not forwarded, so handlers
 * always receive their default of 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.MultiPa.ParametersHandling;

namespace MiteRia.MultiPa.ParametersHandling
{
    public class ParametersHandlingController : IParametersHandlingController
    {
        /// <summary>
        /// Filled once in the constructor and only read afterwards; a parameter with no entry is
        /// reported as unsupported.
        /// </summary>
        private Dictionary<MultiPaSetupParameter, MultiPaParameterHandler> m_handlers;

        public ParametersHandlingController()
        {
            m_handlers = new Dictionary<MultiPaSetupParameter, MultiPaParameterHandler>();
            // Enum.GetValues lists every named member. If two names shared a value, Add would
            // throw on the duplicate key.
            foreach (MultiPaSetupParameter parameter in Enum.GetValues(typeof(MultiPaSetupParameter)))
            {
                MultiPaParameterHandler handler = ParametersHandlersFactory.Get(parameter);
                if (handler != null)
                {
                    m_handlers.Add(parameter, handler);
                }
            }
        }

        public MultiPaSetupErrorCodes SetParameter(IWovConfiguration _configuration, Guid _appGuid, uint _parameterId, uint _reserved,
            bool _nonVolatile, byte[] _parameterValue)
        {
            MultiPaParameterHandler handler;
            MultiPaSetupErrorCodes result = GetHandler(_parameterId, out handler);
            if (MultiPaSetupErrorCodes.MultiPaSuccess != result)
            {
                return result;
            }

            // _reserved is dropped here; the handler's Set receives its default of 0.
            return handler.Set(_configuration, _appGuid, _parameterValue, _nonVolatile);
        }

        public MultiPaSetupErrorCodes GetParameter(IWovConfiguration _configuration, Guid _appGuid, uint _parameterId, uint _reserved,
            ref byte[] _parameterValue, ref uint _parameterSize)
        {
            MultiPaParameterHandler handler;
            MultiPaSetupErrorCodes result = GetHandler(_parameterId, out handler);
            if (MultiPaSetupErrorCodes.MultiPaSuccess != result)
            {
                return result;
            }

            return handler.Get(_configuration, _appGuid, ref _parameterValue, ref _parameterSize);
        }

        /// <summary>
        /// Tells two failures apart: an id with no enum member gives MultiPaUnknownParameterId, and
        /// a defined parameter whose handler could not be built gives MultiPaGenericError.
        /// </summary>
        private MultiPaSetupErrorCodes GetHandler(uint _parameterId, out MultiPaParameterHandler _handler)
        {
            _handler = null;
            if (!Enum.IsDefined(typeof(MultiPaSetupParameter), _parameterId))
            {
                AudioServiceLogger.Instance.LogMessage($"MultiPa setup parameter with id: {_parameterId} not defined.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaUnknownParameterId;
            }

            // The cast is safe only because IsDefined has already confirmed the id names a member.
            var parameter = (MultiPaSetupParameter) _parameterId;
            if (!m_handlers.ContainsKey(parameter))
            {
                AudioServiceLogger.Instance.LogMessage("MultiPa setup parameter: " + parameter.ToString() + " not supported.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaGenericError;
            }

            _handler = m_handlers[parameter];
            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }
    }
}
