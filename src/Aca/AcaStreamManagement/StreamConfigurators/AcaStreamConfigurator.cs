/*
 * Abstract base for stream configurators that fixes each one's tier, sequence tag and name at
 * construction. It wraps the subclass's ConfigureMethod and DeConfigureMethod with start and end
 * log lines. The controller filters configurators by ConfiguratorType and calls only the public
 * Configure and DeConfigure.
 */
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaStreamManagement.StreamConfigurators
{
    public abstract class AcaStreamConfigurator : IAcaStreamConfigurator
    {
        protected abstract AcaStatus ConfigureMethod(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy);
        protected abstract AcaStatus DeConfigureMethod(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy);

        /// <summary>
        /// Each subclass decides when it applies; the base itself never calls this.
        /// </summary>
        protected abstract bool IsRequired(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy);
        public AcaStreamConfiguratorType ConfiguratorType { get; }
        public AcaStreamConfiguratorSequence ConfiguratorSequence { get; }
        public string Name { get; }
        /// <summary>
        /// The protected setter lets a subclass record that its setup is in place; the base never
        /// changes it.
        /// </summary>
        public bool IsConfigured { get; protected set; }

        public AcaStreamConfigurator(AcaStreamConfiguratorType _configType, AcaStreamConfiguratorSequence _configSeq,
            string _name)
        {
            ConfiguratorType = _configType;
            ConfiguratorSequence = _configSeq;
            Name = _name;
        }

        public AcaStatus Configure(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy)
        {
            AudioServiceLogger.Instance.LogInfoMessage(Name + "::Configure Start.", ServiceLogComponentsMask.AcaStreamConfiguration);
            // An exception from the subclass propagates past this call, so the End line is written
            // only on a normal return.
            var ret = ConfigureMethod(_request, _endpointProxy);
            AudioServiceLogger.Instance.LogInfoMessage(Name + "::Configure End.", ServiceLogComponentsMask.AcaStreamConfiguration);
            return ret;
        }

        public AcaStatus DeConfigure(IAcaPhysicalRequest _request, IKsEndpointProxy _endpointProxy)
        {
            AudioServiceLogger.Instance.LogInfoMessage(Name + "::DeConfigure Start.", ServiceLogComponentsMask.AcaStreamConfiguration);
            var ret = DeConfigureMethod(_request, _endpointProxy);
            AudioServiceLogger.Instance.LogInfoMessage(Name + "::DeConfigure End.", ServiceLogComponentsMask.AcaStreamConfiguration);
            return ret;
        }
    }
}
