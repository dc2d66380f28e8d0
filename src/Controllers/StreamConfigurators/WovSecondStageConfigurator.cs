/*
 * Second-stage wake-on-voice configurator that delivers its data to the driver through IOCTL WOV
 * parameters. It applies only when the base class requires it and the device is LP capable.
 * Enabling reads the driver's second-stage flag and writes it only when it is off. WOV
 * configuration and pre-processing configuration, the latter prefixed with a header, are each sent
 * as big parameters.
 */
using System;
using System.Configuration.Install;
using MiteRia.ControlModuleWrapper;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;
using MiteRia.MultiPa;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.StreamConfigurators
{
    using System.Collections.Generic;
    using MiteRia.Logger;

    public class WovSecondStageConfigurator : WovDetectionVerificationConfigurator
    {
        //----------------------------------------------------------------------------------------------------------------------------
        public WovSecondStageConfigurator( Func<IWovConfiguration> _wovConfiguration, IControl _control, IIntelIOCTLControl _ioctlControl, IAudioRegistryController _registryController, IPpDllController _ppDllController )
            : base(_wovConfiguration, _control, _registryController, _ppDllController)
        {
            m_ioctlControl = _ioctlControl;
        }

        public override bool IsRequired( KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phrase )
        {
            // Short-circuits: LP capability is checked only once the base conditions hold.
            return base.IsRequired( _deviceConfiguration, _mode, _phrase ) && _deviceConfiguration.DeviceInfo.IsLpCapable;
        }
        //----------------------------------------------------------------------------------------------------------------------------
        protected override bool EnableSecondStage()
        {
            try
            {
                AudioServiceLogger.Instance.LogInfoMessage( "Enabling Second Stage Configuration", ServiceLogComponentsMask.AudioService );
                uint secondStageEnalbed = 0;
                m_ioctlControl.GetTinyParameter(
                    IOCTL_FEATURE.FEATURE_WOV,
                    (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_SECOND_STAGE_ENABLED,
                    ref secondStageEnalbed );

                // Convert.ToBoolean on the read value treats any non-zero value as enabled, so the
                // flag is written only when the driver reports 0.
                if( Convert.ToBoolean( secondStageEnalbed ) == false )
                {
                    m_ioctlControl.SetTinyParameter(
                        IOCTL_FEATURE.FEATURE_WOV,
                        (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_SECOND_STAGE_ENABLED,
                        Convert.ToUInt32( true ),
                        false );
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage( "Second Stage Configuration already enabled", ServiceLogComponentsMask.AudioService );
                }
                // Returns true whether the flag was already set or was just written.
                return true;
            }
            catch( Exception e )
            {
                AudioServiceLogger.Instance.LogWarningMessage( string.Format("Unable to enable Second Stage Configuration.\n{0}", e), ServiceLogComponentsMask.AudioService );
            }
            // Reached only when reading or writing the flag threw; the warning already holds the
            // exception.
            return false;
        }

        //----------------------------------------------------------------------------------------------------------------------------
        protected override void ConfigureWov( byte[] _wovConfig )
        {
            // A null or empty configuration is skipped silently and nothing is sent.
            if( _wovConfig != null && _wovConfig.Length > 0 )
            {
                m_ioctlControl.SetBigParameter(
                    IOCTL_FEATURE.FEATURE_WOV,  (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_CONFIG_DATA, _wovConfig );
            }
        }
        //----------------------------------------------------------------------------------------------------------------------------
        protected override void ConfigurePreProcessing( List<byte> _ppConfig )
        {
            if( _ppConfig != null )
            {
                // The header bytes are inserted at the front of the caller's own list, so the list
                // passed in is modified.
                _ppConfig.InsertRange( 0, m_ppConfigHeader.ToByteArray() );

                m_ioctlControl.SetBigParameter(
                    IOCTL_FEATURE.FEATURE_WOV, (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_PP_CONFIG_DATA, _ppConfig.ToArray() );
            }
        }

        private IIntelIOCTLControl m_ioctlControl;
    }
}
