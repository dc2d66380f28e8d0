/*
 * Chooses a registry reader: isolation OS builds get the state reader bound to the service handle,
 * and all other versions and builds get the legacy reader.
 */
using MiteRia.Misc;
using System;

namespace MiteRia.Controllers.RegistryControllers
{
    public class RegistryReaderFactory
    {
        public IRegistryReader Create(int _version, int _build, IntPtr _serviceHandle)
        {
            if (OsVersion.IsIsolationOsVersion(_version, _build))
            {
                return new StateRegistryReaderIsolation(_serviceHandle);
            }
            return new RegistryReaderLegacy();
        }
    }
}
