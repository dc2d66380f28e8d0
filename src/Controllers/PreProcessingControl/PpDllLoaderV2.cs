/*
 * Caches one PpDllClientWrapper per DLL path. LoadDll creates a wrapper only the first time a path
 * is seen, and GetPpDllWrapper returns the cached one, or null for a path never loaded. Keys use
 * the default case-sensitive string comparison, so paths that differ only in case get separate
 * wrappers.
 */
using MiteRia.ControlModuleWrapper;
using System.Collections.Generic;
using System.ComponentModel;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class PpDllLoaderV2 : IPpDllLoaderV2
    {
        private Dictionary<string, IPpDllClientWrapper> m_ppDllClientWrappers = new Dictionary<string, IPpDllClientWrapper>();

        public IPpDllClientWrapper GetPpDllWrapper(string _dllPath)
        {
            IPpDllClientWrapper wrapper;
            if (!m_ppDllClientWrappers.TryGetValue(_dllPath, out wrapper))
            {
                return null;
            }

            return wrapper;
        }

        public void LoadDll(string _dllPath)
        {
            if (string.IsNullOrEmpty(_dllPath))
            {
                throw new InvalidEnumArgumentException(nameof(_dllPath));
            }

            if (!m_ppDllClientWrappers.ContainsKey(_dllPath))
            {
                m_ppDllClientWrappers.Add(_dllPath, new PpDllClientWrapper(_dllPath));
            }
        }
    }
}
