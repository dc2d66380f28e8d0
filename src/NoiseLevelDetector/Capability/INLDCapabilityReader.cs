namespace MiteRia.NoiseLevelDetector.Capability
{
    using System;
    using System.Collections.Generic;
    using MiteRia.Core.EndpointManagement;

    /// <summary>
    /// NLD Capability Reader
    /// </summary>
    public interface INLDCapabilityReader
    {
        /// <summary>
        /// NLD Detector  Get capabilities.
        /// </summary>
        /// <param name="_endpointProxy">An endpoint proxy.</param>
        /// <param name="_supportedModules">Out, the supported modules.</param>
        CALRINO_NLDAPI_STATUS NLDDetectorGetCaps(IKsEndpointProxy _endpointProxy, ref Dictionary<Guid, List<Guid>> _supportedModules);
    }
}
