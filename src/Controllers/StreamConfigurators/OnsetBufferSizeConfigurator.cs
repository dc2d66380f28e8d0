/*
 * Configures the driver's wake-on-voice onset buffer length for dingless speech mode in the
 * pre-stream-creation phase. ConfigurationMethod reads an override in milliseconds from the
 * registry and checks its range. It sends an accepted value to the driver as a tiny WOV parameter.
 * An out-of-range value is logged and skipped with a false result, and exceptions passed to
 * ExceptionHandler are logged as errors.
 */
using System;
using System.Diagnostics;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class OnsetBufferSizeConfigurator : LpalStreamConfigurator
    {
        //----------------------------------------------------------------------------------------------------------------------------
        #region C'tor & D'Tor
        public OnsetBufferSizeConfigurator( IAudioRegistryController _registryController, IIntelIOCTLControl _ioctlControl )
            : base( eIntcSpeechMode.IntelSpeechModeDingless, ConfigurationPhase.PreStreamCreation )
        {
            m_registryController = _registryController;
            m_ioctlControl = _ioctlControl;
        }
        #endregion
        //----------------------------------------------------------------------------------------------------------------------------
        #region Protected Members
        protected override bool ConfigurationMethod( KsStatus _deviceConfiguration )
        {
            // The registry value is used as is, in milliseconds, with no conversion.
            int onsetBufferEnd = m_registryController.GetOverrideOnsetBufferSize();
            AudioServiceLogger.Instance.LogInfoMessage( String.Format( "Setting onset buffer value to: {0}ms.", onsetBufferEnd ), ServiceLogComponentsMask.AudioService );
            // Both bounds are inclusive: 0 and 5000 are accepted, while -1 or 5001 are logged and
            // skipped.
            if( onsetBufferEnd < MinimumOnsetBufferInMs || onsetBufferEnd > MaximumOnsetBufferInMs )
            {
                AudioServiceLogger.Instance.LogInfoMessage( String.Format( "Registry value: {0}ms.\n", onsetBufferEnd ) +
                                                   String.Format( "Minimum: {0}ms.\n", MinimumOnsetBufferInMs ) +
                                                   String.Format( "Maximum: {0}ms.\n", MaximumOnsetBufferInMs ) +
                                                   "Ommiting onset buffer configuration because value is invalid.", ServiceLogComponentsMask.AudioService );
                return false;
            }

            //Set value
            m_ioctlControl.SetTinyParameter(
                IOCTL_FEATURE.FEATURE_WOV,
                (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_ONSET_BUFFER_MS,
                (uint)onsetBufferEnd,
                false );

            // True only after the parameter has been sent.
            return true;
        }

        protected override void ExceptionHandler( Exception _ex )
        {
            AudioServiceLogger.Instance.LogMessage( String.Format( "Failed to configure onset buffer.\n{0}", _ex ), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService );
        }
        #endregion
        //----------------------------------------------------------------------------------------------------------------------------
        #region Defines
        public const int MinimumOnsetBufferInMs = 0; 
        /// <summary>
        /// Upper limit for the registry override, in milliseconds.
        /// </summary>
        public const int MaximumOnsetBufferInMs = 5000;
        #endregion

        private IIntelIOCTLControl m_ioctlControl;
        private IAudioRegistryController m_registryController;
    }
}
