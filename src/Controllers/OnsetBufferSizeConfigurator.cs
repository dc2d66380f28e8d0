/*
 * Sends a registry override of the onset buffer length, in milliseconds, to the driver's
 * wake-on-voice feature. Configure reads the value and logs it. A value outside the 0–5000 ms
 * range is dropped with an audit log entry, and any other value is sent through SetTinyParameter.
 * The device status argument is not read. Exceptions from the registry read or the IOCTL call are
 * caught and logged.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Diagnostics;
using IOCTLIFace = MiteRia.ControlModuleWrapper.IIntelIOCTLControl;

namespace MiteRia.Controllers
{
    /// <summary>
    /// Configures overriden onset buffer size.
    /// </summary>
    public class OnsetBufferSizeConfigurator : IStreamConfigurator
    {
        /// <summary>
        /// Minimum size of onset buffer.
        /// </summary>
        public const int MinimumOnsetBufferInMs = 0;
        /// <summary>
        /// Maximum size of onset buffer.
        /// 5 seconds is more than enough for hot-word detection.
        /// </summary>
        public const int MaximumOnsetBufferInMs = 5000;

        /// <summary>
        /// Ioctl control.
        /// </summary>
        private IOCTLIFace m_ioctlControl;
        /// <summary>
        /// Registry controller.
        /// </summary>
        private IAudioRegistryController m_registryController;

        /// <summary>
        /// Both dependencies are stored as given and are used only in Configure.
        /// </summary>
        public OnsetBufferSizeConfigurator(IAudioRegistryController _registryController, IOCTLIFace _ioctlControl)
        {
            m_registryController = _registryController;
            m_ioctlControl = _ioctlControl;
        }

        /// <summary>
        /// Configures onset buffer size.
        /// </summary>
        public void Configure(KsStatus _deviceConfiguration)
        {
            try
            {
                // The registry read sits inside the try, so a failed read is logged the same way
                // as a failed IOCTL call.
                int overridenOnsetBufferValueMs = m_registryController.GetOverrideOnsetBufferSize();

                // This info message is written before the range check, so a value that is later
                // rejected is still reported as being set.
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Setting onset buffer value to: {overridenOnsetBufferValueMs}ms.");

                // Both bounds are inclusive: 0 and 5000 pass, while -1 or 5001 skip configuration.
                if (overridenOnsetBufferValueMs < MinimumOnsetBufferInMs
                    || overridenOnsetBufferValueMs > MaximumOnsetBufferInMs)
                {
                    AudioServiceLogger.Instance.LogMessage(
                        $"Registry value: {overridenOnsetBufferValueMs}ms.\n" +
                        $"Minimum: {MinimumOnsetBufferInMs}ms.\n" +
                        $"Maximum: {MaximumOnsetBufferInMs}ms.\n" +
                        "Onset buffer configuration skipped.",
                        EventLogEntryType.SuccessAudit);
                    return;
                }

                // The range check guarantees a non-negative value, so the uint cast leaves it
                // unchanged; for example, 250 ms is sent as 250.
                m_ioctlControl.SetTinyParameter(
                    IOCTL_FEATURE.FEATURE_WOV,
                    (uint) WakeOnVoiceParameterType.OnsetBufferSize,
                    (uint) overridenOnsetBufferValueMs,
                    false);
            }
            catch (Exception e)
            {
                // The exception text is added to the error entry, and the method then returns
                // normally.
                AudioServiceLogger.Instance.LogMessage(
                    $"Failed to configure onset buffer.\n{e}",
                    EventLogEntryType.Error);
            }
        }
    }
}
