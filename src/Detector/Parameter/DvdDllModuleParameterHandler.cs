/*
 * Turns detector parameter get and set requests into calls on the DVD client wrapper. Each call
 * packs version 1, the module GUID and the parameter ID into a zero-initialized request structure.
 * The wrapper's boolean result becomes a status code, with false mapped to generic failure and
 * logged. Both methods return success only when the wrapper reports true.
 */
using System;
using MiteRia.DetectionVerification;
using static MiteRia.DetectionVerification.DvdTypes;
using MiteRia.Logger;

namespace MiteRia.Detector.Parameter
{
    public class DvdDllModuleParameterHandler : IDetectorParameterHandler
    {
        private IDvdClientWrapper m_dvdClientWrapper;

        public DvdDllModuleParameterHandler(IDvdClientWrapper _dvdClientWrapper)
        {
            m_dvdClientWrapper = _dvdClientWrapper;
        }

        public CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, UInt32 _paramId, ref Byte[] _paramValue,
            DetectorModuleType _detectorModuleType)
        {
            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            // Default zeroes every field, so only the three fields set below carry values.
            Calrino_DV_Parameter_Info parameterInfo = default(Calrino_DV_Parameter_Info);

            parameterInfo.Version = 1;
            parameterInfo.ModuleId = _detectorId;
            parameterInfo.ParameterId = _paramId;

            // The wrapper writes the result into the caller's buffer through the ref argument. On
            // failure, the buffer holds whatever the wrapper left there.
            if (!m_dvdClientWrapper.GetParameter(parameterInfo, ref _paramValue))
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                AudioServiceLogger.Instance.LogErrorMessage("Call failed.", ServiceLogComponentsMask.Detector);
            }

            return status;
        }

        public CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, UInt32 _paramId, Byte[] _paramValue,
            DetectorModuleType _detectorModuleType)
        {
            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            Calrino_DV_Set_Parameter intelDetectorSetParameter = default(Calrino_DV_Set_Parameter);

            intelDetectorSetParameter.ParameterInfo.Version = 1;
            intelDetectorSetParameter.ParameterInfo.ModuleId = _detectorId;
            intelDetectorSetParameter.ParameterInfo.ParameterId = _paramId;
            // The size comes from the array length, so a null value throws here before the wrapper
            // is called.
            intelDetectorSetParameter.ParameterDataSize = (UInt32)_paramValue.Length;
            intelDetectorSetParameter.ParameterData = _paramValue;

            // Both the size and the data go in the same structure, so the two always agree.
            if (!m_dvdClientWrapper.SetParameter(intelDetectorSetParameter))
            {
                AudioServiceLogger.Instance.LogErrorMessage("Call failed.", ServiceLogComponentsMask.Detector);
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
            }

            return status;
        }
    }
}
