/*
 * Base class for MultiPa setup parameters. Get and Set log the request, check the byte array's
 * length against one fixed size, then hand off to the subclass's GetMethod or SetMethod. Any
 * exception from logging, the size check or the subclass becomes MultiPaGenericError. Get also
 * answers size queries: a null or empty buffer returns success with _parameterSize set to the
 * expected size, so a caller can allocate that much and call again.
 */
using System;
using System.Diagnostics;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.MultiPa.ParametersHandling
{
    public abstract class MultiPaParameterHandler
    {
        /// <summary>
        /// Identifies the parameter and supplies its name in every log message.
        /// </summary>
        public readonly MultiPaSetupParameter m_parameter;

        /// <summary>
        /// The exact byte count required in both directions; buffers that are shorter or longer are
        /// rejected alike.
        /// </summary>
        private readonly uint m_expectedParameterSize;

        public MultiPaParameterHandler(MultiPaSetupParameter _parameter, uint _expectedParameterSize)
        {
            m_parameter = _parameter;
            m_expectedParameterSize = _expectedParameterSize;
        }

        public MultiPaSetupErrorCodes Get(IWovConfiguration _wovConfig, Guid _appGuid, ref byte[] _parameterValue, ref uint _parameterSize,
            uint _reserved = 0)
        {
            MultiPaSetupErrorCodes result = MultiPaSetupErrorCodes.MultiPaSuccess;

            try
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Get {m_parameter.ToString()}: app guid: {_appGuid}, paramater array size: {_parameterValue?.Length}, parameter size: {_parameterSize}.",
                    ServiceLogComponentsMask.AudioService);

                // With an expected size of 4: a null buffer returns success with size 4, a length
                // of 4 reaches GetMethod, and a length of 8 returns MultiPaInvalidArgument.
                if (_parameterValue != null && _parameterValue.Length > 0)
                {
                    result = CheckParameterSize(_parameterValue.Length);
                    if (MultiPaSetupErrorCodes.MultiPaSuccess == result)
                    {
                        // The base never sets _parameterSize on this path; it stays as the caller
                        // passed it unless GetMethod changes it.
                        result = GetMethod(_wovConfig, _appGuid, ref _parameterValue, ref _parameterSize, _reserved);
                    }
                }
                else
                {
                    // This is the size-query path: nothing is read, and success is returned with
                    // the required length.
                    _parameterSize = m_expectedParameterSize;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to get {m_parameter.ToString()}:\n{e}",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                result = MultiPaSetupErrorCodes.MultiPaGenericError;
            }

            return result;
        }

        public MultiPaSetupErrorCodes Set(IWovConfiguration _wovConfig, Guid _appGuid, byte[] _parameterValue, bool _nonVolatile = false,
            uint _reserved = 0)
        {
            MultiPaSetupErrorCodes result = MultiPaSetupErrorCodes.MultiPaSuccess;

            try
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Set {m_parameter.ToString()}: app guid: {_appGuid}, paramater array size: {_parameterValue?.Length}, non volatile: {_nonVolatile}.",
                    ServiceLogComponentsMask.AudioService);

                // A null array counts as length 0, so it fails the check unless the expected size
                // is 0.
                result = CheckParameterSize(_parameterValue?.Length ?? 0);
                if (MultiPaSetupErrorCodes.MultiPaSuccess == result)
                {
                    result = SetMethod(_wovConfig, _appGuid, _parameterValue, _nonVolatile, _reserved);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to set {m_parameter.ToString()}:\n{e}",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                result = MultiPaSetupErrorCodes.MultiPaGenericError;
            }

            return result;
        }

        /// <summary>
        /// Virtual so a subclass can replace the exact-match rule. The failure is logged before the
        /// error is returned.
        /// </summary>
        protected virtual MultiPaSetupErrorCodes CheckParameterSize(int _parameterSize)
        {
            if (_parameterSize != m_expectedParameterSize)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"{m_parameter.ToString()} invalid parameter size, expected: {m_expectedParameterSize}, actual: {_parameterSize}.",
                    EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return MultiPaSetupErrorCodes.MultiPaInvalidArgument;
            }

            return MultiPaSetupErrorCodes.MultiPaSuccess;
        }

        /// <summary>
        /// Called only with a buffer whose length passed CheckParameterSize.
        /// </summary>
        protected abstract MultiPaSetupErrorCodes GetMethod(IWovConfiguration _wovConfig, Guid _appGuid, ref byte[] _parameterValue,
            ref uint _parameterSize, uint _reserved);

        /// <summary>
        /// Called only after CheckParameterSize has accepted the array's length.
        /// </summary>
        protected abstract MultiPaSetupErrorCodes SetMethod(IWovConfiguration _wovConfig, Guid _appGuid, byte[] _parameterValue,
            bool _nonVolatile, uint _reserved);
    }
}
