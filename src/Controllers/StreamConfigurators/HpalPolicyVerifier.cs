/*
 * Before a stream is created, rejects any device that is an integrated microphone array without
 * low-power capability; it logs an error and throws ConfigurationNotSupportedException.
 */
using System;
using System.Diagnostics;

using MiteRia.DataTypes;
using MiteRia.DataTypes.Exceptions;
using MiteRia.Logger;


namespace MiteRia.Controllers.StreamConfigurators
{
    /// <summary>
    /// Blocks any attempt to open exclusive stream on shared microphone arrays.
    /// </summary>
    public class HpalPolicyVerifier : StreamConfigurator
    {
        public HpalPolicyVerifier() : base(eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.PreStreamCreation)
        { }

        protected override bool ConfigurationMethod(KsStatus _deviceConfiguration)
        {
            // Both conditions must hold to reject a device. A non-integrated device, or an
            // integrated one that is LP-capable, passes and the method returns true.
            if (_deviceConfiguration.DeviceInfo.IsIntegratedArray && !_deviceConfiguration.DeviceInfo.IsLpCapable)
            {
                AudioServiceLogger.Instance.LogMessage("Device " + _deviceConfiguration.DeviceInfo.FriendlyName + " has failed HPAL policy violation check.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw new ConfigurationNotSupportedException();
            }
            return true;
        }

        /// <summary>
        /// Logs a second, more general error and rethrows, so the failure is not absorbed here.
        /// </summary>
        protected override void ExceptionHandler(Exception _ex)
        {
            AudioServiceLogger.Instance.LogMessage("Configuration is not supported, HPAL is blocked on integrated microphone array.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            throw _ex;
        }
    }
}
