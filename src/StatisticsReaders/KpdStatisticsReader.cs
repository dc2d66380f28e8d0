using System;
using System.Threading;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.StatisticsReaders
{
    /// <summary>
    /// Reads the key phrase detection statistics of the low power stage from the driver every
    /// registry-set interval (seconds) while a stream runs, and logs them.
    /// </summary>
    public class KpdStatisticsReader : IStatisticsReader
    {
        private readonly IIntelIOCTLControl m_ioctlControl;
        private readonly IAudioRegistryController m_registryController;
        private readonly object m_timerLock = new object();
        private Timer m_timer;

        public KpdStatisticsReader(IIntelIOCTLControl _ioctlControl, IAudioRegistryController _registryController)
        {
            m_ioctlControl = _ioctlControl;
            m_registryController = _registryController;
        }

        /// <summary>
        /// The statistics come from the low power stage, which runs in dingless and detection mode,
        /// and only when the registry turns them on.
        /// </summary>
        public bool IsSupported(KsStatus _deviceConfiguration, eIntcSpeechMode _mode)
        {
            return m_registryController.GetKpdStatisticsEnable() && _mode >= eIntcSpeechMode.IntelSpeechModeDingless;
        }

        public void StartReading()
        {
            int interval = m_registryController.GetKpdStatisticsInterval();
            lock (m_timerLock)
            {
                m_timer?.Dispose();
                m_timer = interval > 0 ? new Timer(_state => ReadStatistics(), null, interval * 1000, interval * 1000) : null;
            }
        }

        public void ReadStatistics()
        {
            try
            {
                var statistics = new byte[256];
                ulong bytesReturned = 0;
                m_ioctlControl.GetBigParameter(IOCTL_FEATURE.FEATURE_WOV, (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_STAGE_STATS_READ, ref statistics, ref bytesReturned);
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Kpd statistics: " + BitConverter.ToString(statistics, 0, (int)Math.Min(bytesReturned, (ulong)statistics.Length)),
                    ServiceLogComponentsMask.AudioService);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogWarningMessage($"Failed to read kpd statistics:\n{e}", ServiceLogComponentsMask.AudioService);
            }
        }

        public void StopReading()
        {
            lock (m_timerLock)
            {
                m_timer?.Dispose();
                m_timer = null;
            }
        }
    }
}
