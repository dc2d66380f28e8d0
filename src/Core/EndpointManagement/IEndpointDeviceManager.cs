namespace MiteRia.Core.EndpointManagement
{
    using System.Threading;
    using MiteRia.DataTypes;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Aggregates several responsiblities related to endpoint device management
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Endpoint",
        Justification = "Endpoint is even in the interface name")]
    public interface IEndpointDeviceManager
    {
        /// <summary>
        /// Returns false and gives no endpoint when none matches the selector.
        /// </summary>
        bool GetEndpoint(IEndpointSelector _endpointSelector, out IKsEndpointProxy _endpoint);

        /// <summary>
        /// Blocks until an endpoint matches or the token is cancelled.
        /// </summary>
        bool AwaitEndpoint(IEndpointSelector _endpointSelector, CancellationToken _cancellationToken, out IKsEndpointProxy _endpoint);
    }

    /// <summary>
    /// Used for narrowing the scope of endpoints enumerated by EndpointManager
    /// </summary>
    public interface IEndpointSelector
    {
        /// <summary>
        /// Provides candidate endpoint that complies with requirements of <paramref name="_availableEndpoints"/>
        /// </summary>
        /// <param name="_availableEndpoints"></param>
        /// <returns>Candidate endpoint. NULL, if no was found matching the criteria</returns>
        IKsEndpointProxy GetEndpoint(System.Collections.Generic.IEnumerable<IKsEndpointProxy> _availableEndpoints);
    }
}
