/*
 * Sends ACA detector calls to the DLL client wrapper that the client manager holds for a module
 * id. Calls for a single module look up one wrapper. If none is found, they return
 * AcaStatusIncorrectModuleId, or zero versions, with every out value set to a default. Only the
 * capability query reads every wrapper and merges their sound lists into one answer.
 */
using System;

using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaDetectorDll
{
    public class AcaDetectorDllApi : IAcaDetectorDllApi
    {
        /// <summary>
        /// Every lookup goes through this manager. This class keeps no wrapper state of its own.
        /// </summary>
        private IAcaDetectorDllClientManager m_detectorDllClientManager;

        public AcaDetectorDllApi(IAcaDetectorDllClientManager _detectorDllClientManager)
        {
            m_detectorDllClientManager = _detectorDllClientManager;
        }

        public AcaStatus ACADetectorBuildArmingData(Guid _moduleId, AcaSoundList _acaSoundList, out AcaConfBlobList _acaConfBlobList)
        {
            var detectorDllWrapper = m_detectorDllClientManager.GetClientWrapper(_moduleId);
            if (detectorDllWrapper == null)
            {
                _acaConfBlobList = default(AcaConfBlobList);
                return AcaStatus.AcaStatusIncorrectModuleId;
            }
            return detectorDllWrapper.ACADetectorBuildArmingData(_moduleId, _acaSoundList, out _acaConfBlobList);
        }

        /// <summary>
        /// With no wrappers loaded the loop does not run, so the result is success with a default
        /// list. The first wrapper that fails stops the loop, and its status is returned.
        /// </summary>
        public AcaStatus ACADetectorGetCaps(out AcaSoundList _acaSoundsList)
        {
            _acaSoundsList = default(AcaSoundList);

            var status = AcaStatus.AcaStatusSuccess;
            foreach (var detectorDllWrapper in m_detectorDllClientManager.GetClientWrappers())
            {
                AcaSoundList soundsList;
                status = detectorDllWrapper.ACADetectorGetCaps(out soundsList);
                if(status != AcaStatus.AcaStatusSuccess)
                {
                    // The partial merge from earlier wrappers is dropped, so a failure never
                    // returns a half-built capability list.
                    _acaSoundsList = default(AcaSoundList);
                    break;
                }

                // The + operator of AcaSoundList appends each wrapper's list. With wrappers X and
                // Y, the result is X's sounds followed by Y's.
                _acaSoundsList += soundsList;
            }
            return status;            
        }

        public AcaStatus ACADetectorVerifyDetection(Guid _moduleId, uint _bufferSize, byte[] _buffer, out UInt64 _startPcValue, out UInt64 _endPcValue, out AcaDetection _acaDetectionData)
        {
            var detectorDllWrapper = m_detectorDllClientManager.GetClientWrapper(_moduleId);
            if (detectorDllWrapper == null)
            {
                _startPcValue = 0;
                _endPcValue = 0;
                _acaDetectionData = default(AcaDetection);
                return AcaStatus.AcaStatusIncorrectModuleId;
            }

            return detectorDllWrapper.ACADetectorVerifyDetection(_moduleId, _bufferSize, _buffer,
                out _startPcValue, out _endPcValue, out _acaDetectionData);
        }

        public void GetAcaDetectorApiVersion(Guid _moduleId, out uint _major, out uint _minor)
        {
            var detectorDllWrapper = m_detectorDllClientManager.GetClientWrapper(_moduleId);
            if (detectorDllWrapper == null)
            {
                _major = 0;
                _minor = 0;
                return;
            }

            detectorDllWrapper.GetAcaDetectorApiVersion(out _major, out _minor);
        }

        public void GetLibraryVersion(Guid _moduleId, out uint _major, out uint _minor, out uint _build, out uint _revision)
        {
            var detectorDllWrapper = m_detectorDllClientManager.GetClientWrapper(_moduleId);
            if (detectorDllWrapper == null)
            {
                _major = 0;
                _minor = 0;
                _build = 0;
                _revision = 0;
                return;
            }

            detectorDllWrapper.GetLibraryVersion(out _major, out _minor, out _build, out _revision);
        }
    }
}
