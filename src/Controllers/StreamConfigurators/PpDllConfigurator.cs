/*
 * Configures the pre-processing DLL for speech-only mode: it always initializes the DLL with the
 * device's capture and reference channel counts. It then applies the pre-processing configuration
 * only for integrated microphone arrays.
 */
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Controllers.StreamConfigurators
{
    public class PpDllConfigurator : StreamConfigurator
    {
        IPpDllController m_ppDllController;

        public PpDllConfigurator(IPpDllController _ppDllController)
            : base(eIntcSpeechMode.IntelSpeechModeSpeechOnly)
        {
            m_ppDllController = _ppDllController;
        }

        public override void Configure(KsStatus _deviceConfiguration)
        {
            // Initialization comes before the array check, so non-array devices still get an
            // initialized DLL, just without configuration.
            m_ppDllController.InitializePpDll(_deviceConfiguration.ChannelsCount, _deviceConfiguration.RefChannelsCount);

            if (_deviceConfiguration.DeviceInfo.IsIntegratedArray)
            {
                m_ppDllController.SetPpConfiguration();
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Non array microphone type - skipping pre processing configuration.",
                    ServiceLogComponentsMask.AudioService);
            }
        }
    }
}
