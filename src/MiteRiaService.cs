namespace MiteRia
{
    using System;
    using System.ServiceProcess;
    using MiteRia.Core;
    using MiteRia.Core.Builders;
    using MiteRia.DataTypes;
    using MiteRia.Logger;

    /// <summary>
    /// The MiteRia Windows service: builds the service core on start, disposes it on stop and
    /// hands power and session events to it.
    /// </summary>
    public class MiteRiaService : ServiceBase
    {
        private IServiceCore m_serviceCore;

        public MiteRiaService()
        {
            ServiceName = "MiteRia";
            CanStop = true;
            CanShutdown = true;
            CanHandlePowerEvent = true;
            CanHandleSessionChangeEvent = true;
        }

        public static void Main()
        {
            Run(new MiteRiaService());
        }

        protected override void OnStart(string[] _args)
        {
            AudioServiceLogger.Instance.LogInfoMessage("MiteRia service starting.");
            m_serviceCore = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            AudioServiceLogger.Instance.LogInfoMessage("MiteRia service started.");
        }

        protected override void OnStop()
        {
            AudioServiceLogger.Instance.LogInfoMessage("MiteRia service stopping.");
            m_serviceCore?.Dispose();
            m_serviceCore = null;
            AudioServiceLogger.Instance.LogInfoMessage("MiteRia service core disposed.");
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        protected override bool OnPowerEvent(PowerBroadcastStatus _powerStatus)
        {
            return m_serviceCore?.HandlePowerEvent(_powerStatus) ?? true;
        }

        /// <summary>
        /// The host's power-setting notification for the display state (GUID_CONSOLE_DISPLAY_STATE)
        /// calls this with the state it carries; ServiceBase has no override for it.
        /// </summary>
        public void OnMonitorPowerEvent(MonitorPowerState _state)
        {
            m_serviceCore?.HandleMonitorPowerEvent(_state);
        }

        protected override void OnSessionChange(SessionChangeDescription _changeDescription)
        {
            if (_changeDescription.Reason == SessionChangeReason.SessionLogoff)
            {
                m_serviceCore?.HandleSessionLogoff((uint)_changeDescription.SessionId);
            }
        }
    }
}
