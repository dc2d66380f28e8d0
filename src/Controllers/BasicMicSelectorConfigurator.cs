/*
 * Routes wake-on-voice capture to one microphone of an array device by sending the driver a
 * mic-selector coefficient matrix. Configure reads a channel index from the registry controller
 * and checks it. It then builds a one-hot coefficient list, has the blob composer serialize it,
 * and sends the blob through the IOCTL control as a big parameter. A non-array device, the -1
 * registry value, or an index at or past ChannelsCount leaves the driver untouched.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Misc;
using System;
using System.Diagnostics;
using System.Linq;
using IOCTLIface = MiteRia.ControlModuleWrapper.IIntelIOCTLControl;

namespace MiteRia.Controllers
{
    /// <summary>
    /// Used to overriden channel number for wake on voice.
    /// </summary>
    public class BasicMicSelectorConfigurator : IStreamConfigurator
    {
        /// <summary>
        /// Registry controller.
        /// </summary>
        private IAudioRegistryController m_registryController;
        /// <summary>
        /// Intel Ioctl control module.
        /// </summary>
        private IOCTLIface m_ioctlControl;
        /// <summary>
        /// Mics Selector blob composer.
        /// </summary>
        private IMicSelBlobComposer m_micSelBlobComposer;
        public BasicMicSelectorConfigurator(IAudioRegistryController _registryController, IOCTLIface _ioctlControl)
        {
            m_registryController = _registryController;
            m_ioctlControl = _ioctlControl;
            // The composer is created here rather than passed in, so every instance serializes
            // with KblMicSelBlobComposer.
            m_micSelBlobComposer = new KblMicSelBlobComposer();
        }

        /// <summary>
        /// Sets overriden channel number based on registry value.
        /// </summary>
        /// <param name="_deviceConfiguration">device status</param>
        public void Configure(KsStatus _deviceConfiguration)
        {
            // Only array devices have channels to choose between, so any other device returns
            // before the registry is read.
            if (!_deviceConfiguration.DeviceInfo.IsArrayType)
            {
                return;
            }

            int selectedChannelNumber = m_registryController.GetWovChannelNumber();

            // -1 from the registry controller means no override, so the driver keeps its own
            // selection.
            if(selectedChannelNumber == -1)
            {
                return; // no need to configure in default state
            }

            // The index is zero-based, so valid values run up to ChannelsCount - 1; with 4
            // channels an index of 4 is rejected and logged.
            if (selectedChannelNumber >= _deviceConfiguration.ChannelsCount)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Provided channel number override configuration: {selectedChannelNumber}" +
                    $" does not match current configuration: {_deviceConfiguration.ChannelsCount}",
                    EventLogEntryType.Error
                );
                return;
            }

            AudioServiceLogger.Instance.LogMessage(
                $"Overriding wov channel number to: {selectedChannelNumber}.",
                EventLogEntryType.SuccessAudit
            );

            // This builds a one-hot vector: with 4 channels and index 2 the coefficients become
            // [0, 0, 1, 0], so only that microphone gets a non-zero weight.
            var coefficients = Enumerable.Repeat(0.0, (int) _deviceConfiguration.ChannelsCount).ToList();
            coefficients[selectedChannelNumber] = 1.0f;

            var blob = m_micSelBlobComposer.GetBlob(coefficients);
            // Exceptions from the IOCTL call are logged here, so a driver error does not leave
            // Configure.
            try
            {
                m_ioctlControl.SetBigParameter(
                    IOCTL_FEATURE.FEATURE_MICSELECTOR,
                    (uint) MicSelectorSetParameterActionType.SetCoefficientMatrix, blob);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(
                    $"Unable to configure mic selector module.\n{e}",
                    EventLogEntryType.Error
                );
            }
        }
        
    }
}
