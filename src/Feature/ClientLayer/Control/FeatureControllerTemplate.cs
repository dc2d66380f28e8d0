using System;
using MiteRia.Feature.ClientLayer.Configuration;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Feature.ModuleLayer;
using MiteRia.Logger;

namespace MiteRia.Feature.ClientLayer.Control
{
    /// <summary>
    /// Common client operations of a detection feature: a client's configuration goes to the
    /// client manager, and the module is reconfigured with the merged configuration whenever that
    /// changes. Registration, unregistration and disconnection run under m_syncLock.
    /// </summary>
    public abstract class FeatureControllerTemplate<TID, TReport, TConfig>
    {
        protected readonly IClientManager<TID, TConfig, TReport> m_clientManager;
        protected readonly IModuleController<TConfig> m_moduleController;
        protected readonly IConfigController<TConfig> m_configController;
        protected readonly ServiceLogComponentsMask m_mask;
        protected readonly object m_syncLock = new object();

        protected FeatureControllerTemplate(IClientManager<TID, TConfig, TReport> _clientManager,
            IModuleController<TConfig> _moduleController, IConfigController<TConfig> _configController,
            ServiceLogComponentsMask _mask)
        {
            m_clientManager = _clientManager;
            m_moduleController = _moduleController;
            m_configController = _configController;
            m_mask = _mask;
        }

        /// <summary>
        /// Registers the client on first use, then adds its configuration.
        /// </summary>
        public virtual bool RegisterConfig(TID _clientId, TConfig _config)
        {
            lock (m_syncLock)
            {
                if (!m_clientManager.IsRegistered(_clientId) && !m_clientManager.RegisterClient(_clientId))
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] failed to register.", _clientId), m_mask);
                    return false;
                }

                bool result = m_clientManager.RegisterDetectionConfig(_clientId, _config);
                if (result && m_configController.HasConfigChanged())
                {
                    Configure();
                }
                return result;
            }
        }

        /// <summary>
        /// Returns false for an unknown client.
        /// </summary>
        protected bool UnregisterConfig(TID _clientId, TConfig _config)
        {
            lock (m_syncLock)
            {
                bool result = m_clientManager.UnregisterDetectionConfig(_clientId, _config);
                if (result && m_configController.HasConfigChanged())
                {
                    Configure();
                }
                return result;
            }
        }

        /// <summary>
        /// Removes the client with all its configuration; its pending wait returns.
        /// </summary>
        protected void DisconnectClient(TID _clientId)
        {
            lock (m_syncLock)
            {
                if (m_clientManager.RemoveClient(_clientId) && m_configController.HasConfigChanged())
                {
                    Configure();
                }
            }
        }

        /// <summary>
        /// Blocks until the client has a report or its query is canceled (false).
        /// </summary>
        protected bool GetReport(TID _clientId, ref TReport _report)
        {
            return m_clientManager.GetReport(_clientId, ref _report);
        }

        protected bool CancelGetReport(TID _clientId)
        {
            return m_clientManager.CancelReportQuery(_clientId);
        }

        /// <summary>
        /// Writes the merged configuration to the module.
        /// </summary>
        protected bool Configure()
        {
            bool result = m_moduleController.Configure(m_configController.GetConfig());
            if (!result)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Module configuration failed.", m_mask);
            }
            return result;
        }
    }
}
