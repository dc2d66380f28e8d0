/*
 * Holds the parts an NLD feature is built from, each as a settable property, so a builder can fill
 * them in for a chosen endpoint.
 */
namespace MiteRia.NoiseLevelDetector.Feature
{
    using MiteRia.Core.Controllers.RegistryControl;
    using MiteRia.Core.EndpointManagement;
    using MiteRia.Feature;
    using MiteRia.Feature.ModuleLayer;
    using MiteRia.NoiseLevelDetector.Capability;
    using MiteRia.NoiseLevelDetector.ClientManager;
    using MiteRia.NoiseLevelDetector.Configuration;
    using MiteRia.NoiseLevelDetector.EndpointManagement;
    using MiteRia.NoiseLevelDetector.EventHandler;
    using MiteRia.NoiseLevelDetector.KsProperty;
    using MiteRia.NoiseLevelDetector.NLDControl;
    using MiteRia.NoiseLevelDetector.RPC;
    using MiteRia.NoiseLevelDetector.Registry;

    /// <summary>
    /// INLD feature interface.
    /// </summary>
    /// <seealso cref="MiteRia.Feature.IFeature" />
    public interface INLDFeature : IFeature
    {   

        ICoreRegistryController CoreRegistryController
        {
            get;
            set;
        }

        IEndpointDeviceManager EndpointManager
        {
            get;
            set;
        }

        /// <summary>
        /// Reads the supported modules into a map from guid to guid list and returns an NLD status.
        /// </summary>
        INLDCapabilityReader CapabilityReader
        {
            get;
            set;
        }

        /// <summary>
        /// Validates threshold lists and observes configurations added or removed for each client.
        /// </summary>
        INLDConfigController ConfigController
        {
            get;
            set;
        }

        /// <summary>
        /// Tracks clients by ulong key and also receives Payload2 notifications.
        /// </summary>
        INLDClientManager ClientManager
        {
            get;
            set;
        }

        /// <summary>
        /// Typed through the generic module layer, so anything that configures NLDConfig fits here.
        /// </summary>
        IModuleController<NLDConfig> ModuleController
        {
            get;
            set;
        }

        INLDEndpointSelector EndpointSelector
        {
            get;
            set;
        }

        /// <summary>
        /// Passes each Payload2 notification out to the clients.
        /// </summary>
        INLDClientEventHandler EventHandler
        {
            get;
            set;
        }

        /// <summary>
        /// Issues the arm, disarm, configure, payload and event-registration property calls against
        /// an endpoint.
        /// </summary>
        INLDKsProperty KsProperty
        {
            get;
            set;
        }

        /// <summary>
        /// Exposes the client-facing NLD operations, each keyed by client key.
        /// </summary>
        INLDController NLDController
        {
            get;
            set;
        }

        IRpcNLDProxy Proxy
        {
            get;
            set;
        }

        INLDFeatureRegistryController RegistryController
        {
            get;
            set;
        }
    }
}
