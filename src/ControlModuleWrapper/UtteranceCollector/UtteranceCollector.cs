/*
 * Owns one native utterance collector created from a config handle and an event handler handle,
 * and then starts enrollment and feeds audio buffers to it. Key phrase callbacks reach managed
 * code through the event handler registered at creation, not through Feed's return value. The
 * instance pointer and the logger pointer from creation are handed back together on Dispose.
 */
using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollector : IUtteranceCollector, IDisposable
    {
        private IntPtr m_collectorPtr;
        private IntPtr m_loggerPtr;
        /// <summary>
        /// Held so that the config and the event handler stay reachable while this collector lives,
        /// because the native collector was built with their handles and the callback delegates.
        /// </summary>
        private IUtteranceCollectorConfig m_config;
        private IUtteranceCollectorEventHandler m_eventHandler;

        public UtteranceCollector(IUtteranceCollectorConfig _config, 
            IUtteranceCollectorEventHandler _eventHandler)
        {
            m_config = _config;
            m_eventHandler = _eventHandler;
            m_collectorPtr = 
                ControlModuleException.CatchDllException(() => 
                    UtteranceCollectorMethods.CreateInstance(_config.Handle, _eventHandler.Handle, ref m_loggerPtr));
        }

        public void Dispose()
        {
            ControlModuleException.CatchDllException(() => 
                UtteranceCollectorMethods.Dispose(m_collectorPtr, m_loggerPtr));
        }

        public MultiChannelWovStatusCode StartUtteranceEnrollment()
        {
            return ControlModuleException.CatchDllException(() =>
                UtteranceCollectorMethods.StartUtteranceEnrollment(m_collectorPtr));
        }

        public MultiChannelWovStatusCode Feed(ManagedMemoryRegion _dataBuffer)
        {
            return ControlModuleException.CatchDllException(() =>
                UtteranceCollectorMethods.Feed(m_collectorPtr, _dataBuffer.Memory));
        }
    }
}
