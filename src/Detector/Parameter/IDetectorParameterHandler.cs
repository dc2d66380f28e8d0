/*
 * Reads and writes a detector's numbered parameters as raw byte arrays, addressed by detector id,
 * parameter id and module type.
 */
namespace MiteRia.Detector.Parameter
{
    using System;
    public interface IDetectorParameterHandler
    {  
        CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, uint _paramId, ref byte[] _paramValue, DetectorModuleType _detectorModuleType);

        CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, uint _paramId, byte[] _paramValue, DetectorModuleType _detectorModuleType);
    }
}
