using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiteRia.Logger;

namespace MiteRia.ControlModuleWrapper.DllClientWrapper
{
    /// <summary>
    /// Wraps every library (*.dll) of the directory through the factory; a missing directory gives
    /// no wrappers.
    /// </summary>
    public class DllClientWrapperLoader<T> : IDllClientWrapperLoader<T>
    {
        private const string m_dllSearchPattern = "*.dll";
        private IDllClientWrapperFactory<T> m_factory;

        public DllClientWrapperLoader(IDllClientWrapperFactory<T> _factory)
        {
            m_factory = _factory;
        }

        public List<T> LoadDllClientWrappers(string _dllDirectory)
        {
            if (string.IsNullOrEmpty(_dllDirectory) || !Directory.Exists(_dllDirectory))
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Dll directory not found: '{_dllDirectory}'.", ServiceLogComponentsMask.AudioService);
                return new List<T>();
            }

            return Directory.GetFiles(_dllDirectory, m_dllSearchPattern)
                .OrderBy(path => path)
                .Select(path => m_factory.GetDllClientWrapper(path))
                .ToList();
        }
    }
}
