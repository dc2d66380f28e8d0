/*
 * Keeps an in-memory list of noise thresholds, each a center level with a hysteresis band, and
 * turns it into the configuration structure sent to the detector. Callers check a new threshold
 * with CheckThresholdCollision and then add it to, or remove it from, the live list that
 * CurrentConfiguration returns. GetThresholdsBetween finds the thresholds whose bands overlap a
 * range of levels. GetConfig sorts the list and copies it, together with values read from the
 * registry controller, into a fixed ten-slot array.
 */
using MiteRia.NoiseLevelDetector.Registry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MiteRia.NoiseLevelDetector.NLDSensorManagement
{
    public interface INLDConfigurator
    {
        bool CheckThresholdCollision(NoiseLevelDetectorThreshold _threshold);

        List<NoiseLevelDetectorThreshold> GetThresholdsBetween(uint _noiseLevelA, uint _noiseLevelB);

        List<NoiseLevelDetectorThreshold> CurrentConfiguration();

        NLDConfigStructure GetConfig();
    }

    public class NLDConfigurator : INLDConfigurator
    {
        private INLDFeatureRegistryController m_registryController;

        /// <summary>
        /// Shared, mutable threshold list; callers change it directly through CurrentConfiguration,
        /// and GetConfig replaces it with a sorted copy.
        /// </summary>
        private List<NoiseLevelDetectorThreshold> m_registeredThresholds = new List<NoiseLevelDetectorThreshold>();

        public NLDConfigurator(INLDFeatureRegistryController _registryController)
        {
            m_registryController = _registryController;
        }

        private void SortThresholds()
        {
            m_registeredThresholds = m_registeredThresholds.OrderBy(t => t.threshold_mBA).ToList();
        }

        public List<NoiseLevelDetectorThreshold> GetThresholdsBetween(uint _noiseLevelA, uint _noiseLevelB)
        {
            // The two levels may come in either order; swapping them lets falling and rising
            // ranges use the same test.
            uint minVal = Math.Min(_noiseLevelA, _noiseLevelB);
            uint maxVal = Math.Max(_noiseLevelA, _noiseLevelB);

            List<NoiseLevelDetectorThreshold> retList = new List<NoiseLevelDetectorThreshold>();

            foreach (var threshVal in m_registeredThresholds)
            {
                // Keeps thresholds whose open band (threshold minus hysteresis, threshold plus
                // hysteresis) overlaps the open range. For example, 60000±2000 overlaps
                // 55000..65000, but 60000 with zero hysteresis is dropped when 60000 is exactly an
                // endpoint.
                if ((threshVal.threshold_mBA + threshVal.histeresis_mBA) > minVal &&
                    (threshVal.threshold_mBA - threshVal.histeresis_mBA) < maxVal)
                {
                    retList.Add(threshVal);
                }
            }

            return retList;
        }

        /// <summary>
        /// Returns false when the new threshold's center lies strictly inside an existing band but
        /// differs from it in center or hysteresis. For example, 61000±500 against a registered
        /// 60000±2000 (band 58000..62000) returns false, while an exact duplicate passes. Only the
        /// new center is tested, not the new band.
        /// </summary>
        public bool CheckThresholdCollision(NoiseLevelDetectorThreshold _threshold)
        {
            foreach (var registeredThreshold in m_registeredThresholds)
            {
                int registeredThresholdMinVal = registeredThreshold.threshold_mBA - registeredThreshold.histeresis_mBA;
                int registeredThresholdMaxVal = registeredThreshold.threshold_mBA + registeredThreshold.histeresis_mBA;

                if (_threshold.threshold_mBA > registeredThresholdMinVal &&
                    _threshold.threshold_mBA < registeredThresholdMaxVal)
                {
                    if (_threshold.histeresis_mBA != registeredThreshold.histeresis_mBA ||
                        _threshold.threshold_mBA != registeredThreshold.threshold_mBA)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public NLDConfigStructure GetConfig()
        {
            SortThresholds();
            NLDConfigStructure retConfig = new NLDConfigStructure();
            retConfig.signature = 0x787658;

            retConfig.configSize = (uint)Marshal.SizeOf(typeof(NLDConfigBlobStructure));

            retConfig.configBlob.notificationMask = m_registryController.GetNLDNotificationMask();
            retConfig.configBlob.interval = m_registryController.GetNLDInterval();
            retConfig.configBlob.measurePeriod_ms = m_registryController.GetNLDMeasurePeriod();
            retConfig.configBlob.thresholdMinInterval = m_registryController.GetNLDThresholdMinInterval();
            retConfig.configBlob.thresholdsCount = (ushort)m_registeredThresholds.Count();
            // The array always has ten slots; slots past thresholdsCount keep default values, and
            // the count is meant to stay within MAX_THRESHOLDS in the sensor manager.
            retConfig.configBlob.thresholds = new NoiseLevelDetectorThreshold[10];
                for (int i = 0; i < m_registeredThresholds.Count(); ++i)
            {
                    retConfig.configBlob.thresholds[i] = m_registeredThresholds[i];

                }

                return retConfig;
        }

        public List<NoiseLevelDetectorThreshold> CurrentConfiguration()
        {
            return m_registeredThresholds;
        }

    }
}
