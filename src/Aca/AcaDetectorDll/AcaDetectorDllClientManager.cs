/*
 * Loads detector DLL client wrappers from the folder named in the feature registry and asks each
 * one for its capabilities. Each distinct module id in the reported sounds is mapped to the
 * wrapper that reported it, so one wrapper can serve several ids. LoadClientWrappers must run
 * before the lookup methods find anything. Until then they log an error and return null, or an
 * empty list. Dispose releases each distinct wrapper once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using FenmeDor.DataTypes;

using MiteRia.Aca.Registry;
using MiteRia.ControlModuleWrapper.DllClientWrapper;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaDetectorDll
{
    public class AcaDetectorDllClientManager : IAcaDetectorDllClientManager, IDisposable
    {
        private IAcaFeatureRegistryController m_featureRegistryController;
        private IDllClientWrapperLoader<IAcaDetectorDllClientWrapper> m_dllLoader;

        /// <summary>
        /// Several keys can point at the same wrapper, which is why Dispose and GetClientWrappers
        /// call Distinct.
        /// </summary>
        private Dictionary<Guid, IAcaDetectorDllClientWrapper> m_moduleIdToWrapperMap;

        private bool m_disposed;

        public AcaDetectorDllClientManager(IAcaFeatureRegistryController _featureRegistryController, IDllClientWrapperLoader<IAcaDetectorDllClientWrapper> _dllLoader)
        {
            m_featureRegistryController = _featureRegistryController;
            m_dllLoader = _dllLoader;

            m_moduleIdToWrapperMap = new Dictionary<Guid, IAcaDetectorDllClientWrapper>();
            m_disposed = false;
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing && m_moduleIdToWrapperMap != null)
                {
                    // Distinct stops a wrapper that is mapped under two module ids from being
                    // disposed twice.
                    foreach (var dllWrapper in m_moduleIdToWrapperMap.Values.Distinct())
                    {
                        dllWrapper.Dispose();
                    }
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        public IAcaDetectorDllClientWrapper GetClientWrapper(Guid _moduleId)
        {
            // An empty map is logged apart from a missing id, which tells the two cases apart in
            // the log. Both return null.
            if (!m_moduleIdToWrapperMap.Any())
            {
                AudioServiceLogger.Instance.LogErrorMessage("AcaDetector dll client wrappers list is empty.", ServiceLogComponentsMask.AudioService);
                return null;
            }

            IAcaDetectorDllClientWrapper wrapper;
            // On a miss, TryGetValue leaves wrapper null, so the method logs and returns null.
            if (!m_moduleIdToWrapperMap.TryGetValue(_moduleId, out wrapper))
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("ClientWrapper with moduleId: {0} does not exist.", _moduleId), ServiceLogComponentsMask.AudioService);
            }
            return wrapper;
        }

        public List<IAcaDetectorDllClientWrapper> GetClientWrappers()
        {
            return m_moduleIdToWrapperMap.Values.Distinct().ToList();
        }

        /// <summary>
        /// Returns false if any exception occurs. Mappings added before the exception stay in the
        /// map. A wrapper whose capability query fails is logged and left out of the map.
        /// </summary>
        public bool LoadClientWrappers()
        {
            var dllDirectory = m_featureRegistryController.GetAcaDetectorDllInstallationDir();
            var dllWrappers = m_dllLoader.LoadDllClientWrappers(dllDirectory);

            try
            {
                foreach (var detectorDllWrapper in dllWrappers)
                {
                    AcaSoundList soundsList;
                    var status = detectorDllWrapper.ACADetectorGetCaps(out soundsList);
                    if(status != AcaStatus.AcaStatusSuccess)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(string.Format("Failed to get capabilities for AcaDetector: {0}, status: {1}.", detectorDllWrapper.DllPath, status), ServiceLogComponentsMask.AudioService);
                        continue;
                    }

                    CreateModuleIdDetectorDllWrapperMap(detectorDllWrapper, soundsList);
                }
            }
            catch (Exception _exc)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Error during aca detector dll client wrappers load:\n" + _exc.Message, ServiceLogComponentsMask.AudioService);
                return false;
            }
            // Example: the loader returns two DLLs. One fails GetCaps, and the other reports
            // sounds with module ids A, A and B. The map becomes {A, B}, and the method returns
            // true. If no DLL maps any id, it returns false.
            return dllWrappers.Any() && m_moduleIdToWrapperMap.Any();
        }

        private void CreateModuleIdDetectorDllWrapperMap(IAcaDetectorDllClientWrapper _wrapper, AcaSoundList _soundList)
        {            
            // Distinct collapses repeated ids from one wrapper. In the example, sounds A, A and B
            // give two entries.
            foreach (var moduleId in _soundList.SoundsList.Select(sound => sound.ModuleId).Distinct())
            {
                // The first wrapper to claim an id keeps it. Later claims are logged with both DLL
                // paths and skipped.
                if (m_moduleIdToWrapperMap.ContainsKey(moduleId))
                {
                    var existingWrapper = m_moduleIdToWrapperMap[moduleId];
                    AudioServiceLogger.Instance.LogErrorMessage("Duplicated module id for multiple client wrappers. " +
                        $"Guid: {moduleId}, " +
                        "wrapper1: " + existingWrapper.DllPath + ", wrapper2: " + _wrapper.DllPath, ServiceLogComponentsMask.AudioService);
                    continue;
                }

                AudioServiceLogger.Instance.LogVerboseMessage($"Adding mapping: {moduleId} - {_wrapper.DllPath}", ServiceLogComponentsMask.AudioService);
                 m_moduleIdToWrapperMap[moduleId] = _wrapper;
            }
        }
    }
}
