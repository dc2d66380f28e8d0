/*
 * Tracks active stream requests against one selected endpoint and runs two tiers of configurators
 * on it. The first StartRequest after the active list is empty picks the endpoint and applies the
 * Global configurators. Each request then gets the Request configurators and joins the list only
 * if they all succeed. StopRequest undoes a request's configurators and, once the list empties,
 * undoes the global tier and drops the endpoint; configurators run in list order and are undone in
 * reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.AcaStreamManagement.StreamConfigurators;
using MiteRia.Aca.DataTypes;
using MiteRia.Aca.EndpointManagement;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaStreamManagement
{
    public class AcaStreamController : IAcaStreamController
    {
        private readonly IAcaEndpointSelector m_acaEndpointSelector;
        /// <summary>
        /// Holds the requests whose Request-tier configuration succeeded; whether it is empty
        /// decides when the global tier is set up and torn down.
        /// </summary>
        private List<IAcaRequest> m_activeRequests = new List<IAcaRequest>();
        private List<IAcaStreamConfigurator> m_configurators;
        /// <summary>
        /// Set by InitializeForRequests and cleared when the global tier fails or is fully torn
        /// down; non-null means the global setup is in place, and it is handed to every
        /// configurator call.
        /// </summary>
        private IKsEndpointProxy m_currentEndpoint;

        public AcaStreamController(IAcaEndpointSelector _acaEndpointSelector,
            List<IAcaStreamConfigurator> _configurators)
        {
            m_acaEndpointSelector = _acaEndpointSelector;
            // The list is kept as given, and its order is the order in which configurators are
            // applied within each tier.
            m_configurators = _configurators;
        }

        public AcaStatus StartRequest(IAcaPhysicalRequest _request)
        {
            var ret = AcaStatus.AcaStatusSuccess;

            // Only a request arriving while no request is active triggers endpoint selection and
            // global configuration; later requests reuse the endpoint already set.
            if (!m_activeRequests.Any())
            {
                AudioServiceLogger.Instance.LogInfoMessage("No previous requests found. " +
                                                           "Running configuration process for new requests.",
                    ServiceLogComponentsMask.AudioService);

                ret = InitializeForRequests();

                if (ret != AcaStatus.AcaStatusSuccess)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"InitializeForRequests ended with status: {ret}. Configure rollback has to be invoked.",
                        ServiceLogComponentsMask.AudioService);
                }
            }

            // A failed global setup leaves ret non-success and the endpoint null, so the request
            // pass is skipped and that failure status is returned.
            if (ret == AcaStatus.AcaStatusSuccess && m_currentEndpoint != null)
            {
                var requestConfigurators = m_configurators.Where(x =>
                    x.ConfiguratorType == AcaStreamConfiguratorType.Request).ToList();

                ret = Configure(_request, requestConfigurators);

                if (ret == AcaStatus.AcaStatusSuccess)
                {
                    m_activeRequests.Add(_request);
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"StartRequest ended with status: {ret}. Configure rollback has to be invoked.",
                        ServiceLogComponentsMask.AudioService);
                }
            }

            return ret;
        }

        public AcaStatus StopRequest(IAcaPhysicalRequest _request)
        {
            var ret = AcaStatus.AcaStatusNoAcaEndpointAvailable;

            if (m_currentEndpoint != null)
            {
                var requestConfigurators = m_configurators.Where(x =>
                        x.ConfiguratorType == AcaStreamConfiguratorType.Request)
                    .ToList();

                ret = DeConfigure(_request, requestConfigurators);

                // The request is removed whatever DeConfigure returned, so a failed teardown still
                // counts it as stopped.
                m_activeRequests.Remove(_request);

                if (!m_activeRequests.Any())
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        "Requests list is empty. Running deconfiguration process.", ServiceLogComponentsMask.AudioService);
                    // When the last request leaves, the status of the global teardown replaces the
                    // request's status as the return value.
                    ret = DeinitializeForRequests();
                }
            }

            return ret;
        }

        private AcaStatus InitializeForRequests()
        {
            var ret = AcaStatus.AcaStatusNoAcaEndpointAvailable;

            m_currentEndpoint = m_acaEndpointSelector.GetAcaEndpoint();

            if (m_currentEndpoint == null)
            {
                return ret;
            }

            var globalConfigurators = m_configurators.Where(x =>
                x.ConfiguratorType == AcaStreamConfiguratorType.Global).ToList();

            ret = Configure(null, globalConfigurators);

            if (ret != AcaStatus.AcaStatusSuccess)
            {
                // Configure has already undone the global setup; clearing the endpoint lets the
                // next request try initialization again from scratch.
                m_currentEndpoint = null;
            }

            return ret;
        }

        private AcaStatus DeinitializeForRequests()
        {
            if (m_currentEndpoint == null)
            {
                return AcaStatus.AcaStatusNoAcaEndpointAvailable;
            }

            var globalConfigurators = m_configurators.Where(x =>
                x.ConfiguratorType == AcaStreamConfiguratorType.Global).ToList();

            var ret = DeConfigure(null, globalConfigurators);

            // If any global configurator fails to undo, the endpoint is kept; it is cleared only
            // when the whole teardown succeeds.
            if (ret == AcaStatus.AcaStatusSuccess)
            {
                m_currentEndpoint = null;
            }

            return ret;
        }

        private AcaStatus Configure(IAcaPhysicalRequest _request,
            List<IAcaStreamConfigurator> _configurators)
        {
            // Starts as AcaStatusError, so an empty configurator list yields an error rather than
            // success.
            var ret = AcaStatus.AcaStatusError;

            foreach (var configurator in _configurators)
            {
                ret = configurator.Configure(_request, m_currentEndpoint);
                if (ret != AcaStatus.AcaStatusSuccess)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        $"Configure method result: {ret}", ServiceLogComponentsMask.AudioService);
                    // Undoes only the configurators before the failing one, in reverse. For
                    // example, with [A, B, C] and B failing, IndexOf gives 1 and GetRange(0, 1)
                    // undoes just A.
                    DeConfigure(_request, _configurators.GetRange(0, _configurators.IndexOf(configurator)));

                    // The global tier is also torn down only when a request pass fails with no
                    // other request active, which is the request that just ran global setup. With
                    // other requests active, or on the global pass itself, the shared setup stays.
                    if (m_activeRequests.Any() || _request == null)
                        break;

                    DeinitializeForRequests();
                    break;
                }
            }

            return ret;
        }

        private AcaStatus DeConfigure(IAcaPhysicalRequest _request, List<IAcaStreamConfigurator> _configurators)
        {
            // Reverses the passed list in place so that teardown runs opposite to setup; every
            // caller hands over a fresh list from ToList or GetRange.
            _configurators.Reverse();
            var finalStatus = AcaStatus.AcaStatusSuccess;

            foreach (var configurator in _configurators)
            {
                var ret = configurator.DeConfigure(_request, m_currentEndpoint);

                if (ret != AcaStatus.AcaStatusSuccess)
                {
                    // Every configurator is still attempted, and the result is the last
                    // non-success status seen; for example, Success, Error, Success gives Error.
                    finalStatus = ret;
                }
            }

            return finalStatus;
        }
    }
}
