/*
 * Reads every detector key from the registry controller and keeps those that name an engine
 * library path. The init header's count and verification timeout are then filled from the result.
 * The out value is always filled, with a non-null list, even when the method returns false.
 */
using System;
using System.Collections.Generic;
using MiteRia.Dvd.Registry;
using MiteRia.Logger;
using static MiteRia.DetectionVerification.DvdTypes;

namespace MiteRia.DetectionVerification
{
    /// <summary>
    /// Builds the verification library's configuration from the registry: one engine per detector
    /// key that names its engine library, and the verification timeout.
    /// </summary>
    public class DvdInitConfigFactory : IDvdInitConfigFactory
    {
        private readonly IDvdRegistryController m_registryController;

        public DvdInitConfigFactory(IDvdRegistryController _registryController)
        {
            m_registryController = _registryController;
        }

        public bool CreateDvdInitConfig(out Calrino_DV_Init_Config _initConfig)
        {
            _initConfig = new Calrino_DV_Init_Config { DetectorEngineInfoList = new List<Calrino_DV_Detector_Engine_Info>() };

            foreach (Guid detectorId in m_registryController.GetDetectorsKeys())
            {
                string enginePath = m_registryController.GetDetectorEngineDllPath(detectorId);
                // A detector whose path is null or empty is logged and skipped, so it is neither
                // counted nor passed to the library.
                if (string.IsNullOrEmpty(enginePath))
                {
                    AudioServiceLogger.Instance.LogWarningMessage("No engine library for detector " + detectorId + ".", ServiceLogComponentsMask.Detector);
                    continue;
                }
                _initConfig.DetectorEngineInfoList.Add(new Calrino_DV_Detector_Engine_Info { DetEngineDllPath = enginePath, DetectorId = detectorId });
            }

            // The count is set after the loop, so it always equals the kept entries; for example,
            // three keys with one empty path give 2.
            _initConfig.InitConfigHeader.DetectorInfoCount = (uint)_initConfig.DetectorEngineInfoList.Count;
            _initConfig.InitConfigHeader.VerificationTimeout = m_registryController.GetVerificationTimeout();

            // Returns true only when at least one engine was kept. The timeout is read even when
            // none was.
            return _initConfig.DetectorEngineInfoList.Count > 0;
        }
    }
}
