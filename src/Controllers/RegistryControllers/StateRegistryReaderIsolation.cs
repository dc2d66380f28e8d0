/*
 * Gives the isolation registry reader the service's parameters state key, fetched through the
 * service handle on every key request. The status code of that fetch is returned unchanged, and
 * the key handle and status are logged only on the first request.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger;
using System;

namespace MiteRia.Controllers.RegistryControllers
{
    public class StateRegistryReaderIsolation : RegistryReaderIsolation
    {
        private IntPtr m_serviceHandle = IntPtr.Zero;
        private bool m_firstCall = true;

        public StateRegistryReaderIsolation(IntPtr _serviceHandler)
        {
            m_serviceHandle = _serviceHandler;
        }

        protected override uint GetRegistryKey(ref IntPtr _keyPtr)
        {
            uint result = IntelRegistryMethods.GetServiceRegistryStateKey(m_serviceHandle,
                                                                            IntelRegistryMethods.SERVICE_REGISTRY_STATE_TYPE.ServiceRegistryStateParameters,
                                                                            ref _keyPtr);
            // Logging once keeps frequent key requests from filling the log, so later results go
            // unlogged even when they fail.
            if (m_firstCall)
            {
                m_firstCall = false;
                AudioServiceLogger.Instance.LogInfoMessage($"Registry state key: 0x{_keyPtr:X}, GetRegistryKey result: 0x{result:X}.");
            }

            return result;
        }
    }
}
