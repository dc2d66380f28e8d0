/*
 * Specializes the shared client manager for Aca2, keyed by ulong client ids with AcaConfigStruct
 * configs and AcaDetectionReport notifications. It creates each client with a fresh default
 * detection config and forwards every report to the clients it is given.
 */
using MiteRia.Aca2.Aca2Config;
using MiteRia.Aca2.Aca2Result;
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Feature.DetectorFeature.ClientLayer.ClientManager;
using MiteRia.Logger;
using System.Collections.Generic;


namespace MiteRia.Aca2.AcaClient
{
    public class AcaClientManager : ClientManagerTemplate<ulong, AcaConfigStruct, AcaDetectionReport, AcaDetectionReport>
    {
        #region Constructor

        public AcaClientManager(IAcaConfigObserver _configObserver)
            : base(_configObserver, ServiceLogComponentsMask.Aca)
        {
        }

        #endregion Constructor

        #region Protected Methods

        protected override IClient<ulong, AcaConfigStruct, AcaDetectionReport> CreateClient(ulong _clientId)
        {
            // Each new client gets its own AcaDetectionConfig instance, so clients do not share
            // config objects.
            return new AcaClient(_clientId, new AcaDetectionConfig());
        }

        protected override void HandleNotificationImpl(AcaDetectionReport _notification, IEnumerable<IClient<ulong, AcaConfigStruct, AcaDetectionReport>> _clients)
        {
            // The same report value goes to every client in enumeration order; an empty sequence
            // does nothing.
            foreach (IClient<ulong, AcaConfigStruct, AcaDetectionReport> client in _clients)
            {
                client.HandleNotification(_notification);
            }
        }
        #endregion
    }
}
