using System.Collections.Generic;
using System.Threading;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Logger;

namespace MiteRia.Feature.ClientLayer.ClientManager
{
    /// <summary>
    /// One client of a detection feature: holds its configuration and a queue of reports that
    /// GetReport hands out one at a time, waiting while the queue is empty. Children decide which
    /// notifications go into the queue (HandleNotificationImpl).
    /// </summary>
    public abstract class ClientTemplate<TID, TConfig, TReport> : IClient<TID, TConfig, TReport>
    {
        protected readonly TID m_ID;
        protected readonly ServiceLogComponentsMask m_mask;
        /// <summary>
        /// Reports not yet handed out; only used under m_lock.
        /// </summary>
        protected readonly Queue<TReport> m_reportQueue = new Queue<TReport>();

        private readonly IDetectionConfig<TConfig> m_detectionConfig;
        private readonly object m_lock = new object();
        /// <summary>
        /// Raised by every CancelReportQuery; a waiting GetReport returns when it changes.
        /// </summary>
        private int m_cancelGeneration;

        /// <summary>
        /// Queues the report when it concerns this client under the given configuration; returns
        /// true when something was queued. Called under the client's lock.
        /// </summary>
        protected abstract bool HandleNotificationImpl(TReport _report, TConfig _config);

        protected ClientTemplate(TID _id, IDetectionConfig<TConfig> _config, ServiceLogComponentsMask _mask)
        {
            m_ID = _id;
            m_detectionConfig = _config;
            m_mask = _mask;
        }

        public TID GetID()
        {
            return m_ID;
        }

        /// <summary>
        /// Waits until a report is queued or CancelReportQuery is called; a report already queued
        /// is returned at once, even after a cancel.
        /// </summary>
        public bool GetReport(ref TReport _report)
        {
            lock (m_lock)
            {
                int generation = m_cancelGeneration;
                while (m_reportQueue.Count == 0 && generation == m_cancelGeneration)
                {
                    Monitor.Wait(m_lock);
                }
                if (m_reportQueue.Count == 0)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(string.Format("[{0}] Report query canceled.", m_ID), m_mask);
                    return false;
                }
                _report = m_reportQueue.Dequeue();
                return true;
            }
        }

        public void CancelReportQuery()
        {
            lock (m_lock)
            {
                m_cancelGeneration++;
                Monitor.PulseAll(m_lock);
            }
        }

        public void HandleNotification(TReport _report)
        {
            lock (m_lock)
            {
                if (HandleNotificationImpl(_report, m_detectionConfig.GetConfig()))
                {
                    Monitor.PulseAll(m_lock);
                }
            }
        }

        public void RegisterConfig(TConfig _config)
        {
            lock (m_lock)
            {
                m_detectionConfig.RegisterConfig(_config);
            }
        }

        public void UnregisterConfig(TConfig _config)
        {
            lock (m_lock)
            {
                m_detectionConfig.UnregisterConfig(_config);
            }
        }

        public TConfig GetClientConfig()
        {
            lock (m_lock)
            {
                return m_detectionConfig.GetConfig();
            }
        }
    }
}
