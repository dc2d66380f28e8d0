namespace MiteRia.Detector.SST.KsProperty
{
    using System;
    using System.Collections.Generic;
    using MiteRia.Core.EndpointManagement;
    

    /// <summary>
    /// A Capability reader for detector feature type.
    /// </summary>
    public interface IDetectorCapabilityReader
    {
        /// <summary>
        /// Check endPoint capability for specific getCaps.
        /// </summary>
        /// <param name="_endpointProxy">An endpoint proxy.</param>
        /// <param name="_supportedModules">Out, the supported modules.</param>
        /// <returns>
        /// Returns true if succeeded, otherwise false
        /// </returns>
        bool DetectorGetCaps(IKsEndpointProxy _endpointProxy, ref Dictionary<Guid, List<Guid>> _supportedModules);
    }
}
