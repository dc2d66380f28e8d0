/*
 * Fills a list passed by reference with the detectors reported as supported.
 */
namespace MiteRia.Detector.Parameter
{
    using System;
    using System.Collections.Generic;

    public interface ICoreParametersHandler
    {
        CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref List<Guid> _supportedDetectors);
    }
}
