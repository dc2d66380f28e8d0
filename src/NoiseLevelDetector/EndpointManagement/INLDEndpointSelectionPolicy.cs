namespace MiteRia.NoiseLevelDetector.EndpointManagement
{
    using MiteRia.DataTypes;
    using System.Collections.Generic;

    /// <summary>
    /// NLD endpoint selection
    /// </summary>
    public interface INLDEndpointSelectionPolicy
    {
        /// <summary>
        /// Selects the specified endpoint proxy list.
        /// </summary>
        /// <param name="_endpointProxyList">The endpoint proxy list.</param>
        EndpointProxy Select(List<EndpointProxy> _endpointProxyList);
    }
}
