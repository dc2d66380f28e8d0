using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Logger;

namespace MiteRia.Feature.ClientLayer.ClientManager
{
    /// <summary>
    /// Keeps the clients of a detection feature by id, tells the config observer about every
    /// configuration a client adds or removes, and passes each notification to the clients.
    /// Children create the clients and decide how a notification reaches them.
    /// </summary>
    public abstract class ClientManagerTemplate<TID, TConfig, TReport, TNotification> : IClientManager<TID, TConfig, TReport>,
        IDetectionEventHandler<TNotification>, IDisposable
    {
        protected readonly ServiceLogComponentsMask m_mask;

        private readonly IConfigObserver<TID, TConfig> m_configObserver;
        private readonly Dictionary<TID, IClient<TID, TConfig, TReport>> m_clients = new Dictionary<TID, IClient<TID, TConfig, TReport>>();
        private readonly object m_lock = new object();

        protected abstract IClient<TID, TConfig, TReport> CreateClient(TID _clientId);

        /// <summary>
        /// Called under the manager's lock with the clients registered now.
        /// </summary>
        protected abstract void HandleNotificationImpl(TNotification _notification, IEnumerable<IClient<TID, TConfig, TReport>> _clients);

        protected ClientManagerTemplate(IConfigObserver<TID, TConfig> _configObserver, ServiceLogComponentsMask _mask)
        {
            m_configObserver = _configObserver;
            m_mask = _mask;
        }

        public bool IsRegistered(TID _clientId)
        {
            lock (m_lock)
            {
                return m_clients.ContainsKey(_clientId);
            }
        }

        public bool RegisterClient(TID _clientId)
        {
            lock (m_lock)
            {
                if (m_clients.ContainsKey(_clientId))
                {
                    AudioServiceLogger.Instance.LogWarningMessage(string.Format("Client[{0}] already registered.", _clientId), m_mask);
                    return false;
                }
                m_clients[_clientId] = CreateClient(_clientId);
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Client[{0}] registered.", _clientId), m_mask);
                return true;
            }
        }

        /// <summary>
        /// Waits outside the manager's lock, so other clients' calls go on meanwhile.
        /// </summary>
        public bool GetReport(TID _clientId, ref TReport _report)
        {
            IClient<TID, TConfig, TReport> client = FindClient(_clientId);
            return client != null && client.GetReport(ref _report);
        }

        public bool CancelReportQuery(TID _clientId)
        {
            IClient<TID, TConfig, TReport> client = FindClient(_clientId);
            client?.CancelReportQuery();
            return client != null;
        }

        public bool RegisterDetectionConfig(TID _clientId, TConfig _config)
        {
            lock (m_lock)
            {
                IClient<TID, TConfig, TReport> client = FindClient(_clientId);
                if (client == null)
                {
                    return false;
                }
                client.RegisterConfig(_config);
                m_configObserver.Added(_clientId, _config);
                return true;
            }
        }

        public bool UnregisterDetectionConfig(TID _clientId, TConfig _config)
        {
            lock (m_lock)
            {
                IClient<TID, TConfig, TReport> client = FindClient(_clientId);
                if (client == null)
                {
                    return false;
                }
                client.UnregisterConfig(_config);
                m_configObserver.Removed(_clientId, _config);
                return true;
            }
        }

        /// <summary>
        /// Returns the default value for an unknown client.
        /// </summary>
        public TConfig GetDetectionConfig(TID _clientId)
        {
            IClient<TID, TConfig, TReport> client = FindClient(_clientId);
            return client != null ? client.GetClientConfig() : default(TConfig);
        }

        /// <summary>
        /// Ends the client's pending wait and withdraws its whole configuration; the session is
        /// reset when the last client goes.
        /// </summary>
        public bool RemoveClient(TID _clientId)
        {
            lock (m_lock)
            {
                IClient<TID, TConfig, TReport> client = FindClient(_clientId);
                if (client == null)
                {
                    return false;
                }
                m_clients.Remove(_clientId);
                client.CancelReportQuery();
                m_configObserver.Removed(_clientId, client.GetClientConfig());
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Client[{0}] removed.", _clientId), m_mask);
                if (m_clients.Count == 0)
                {
                    SessionReset();
                }
                return true;
            }
        }

        public void HandleNotification(TNotification _notification)
        {
            lock (m_lock)
            {
                HandleNotificationImpl(_notification, m_clients.Values.ToList());
            }
        }

        /// <summary>
        /// Called when no client is left.
        /// </summary>
        protected virtual void SessionReset()
        {
            AudioServiceLogger.Instance.LogInfoMessage("No clients left, session reset.", m_mask);
        }

        /// <summary>
        /// Ends every pending wait, so no RPC call stays blocked on a disposed feature.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                foreach (IClient<TID, TConfig, TReport> client in m_clients.Values)
                {
                    client.CancelReportQuery();
                }
                m_clients.Clear();
            }
        }

        private IClient<TID, TConfig, TReport> FindClient(TID _clientId)
        {
            lock (m_lock)
            {
                IClient<TID, TConfig, TReport> client;
                return m_clients.TryGetValue(_clientId, out client) ? client : null;
            }
        }
    }
}
