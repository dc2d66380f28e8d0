/*
 * Maps application ids to detector clients. A client is created through the factory on the first
 * request for an id and is disposed on release. Every client gets the dispatcher passed to the
 * constructor. IsAnyArmed asks each held client, so a detector's armed state can be checked across
 * all applications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.Logger;

namespace MiteRia.Detector.DetectorClient
{
    public class DetectorsClientsManager : IDetectorsClientsManager
    {
        Dictionary<Guid, IDetectorsClient> m_detectorsClients;
        IDetectorsClientFactory m_detectorClientDataFactory;
        IVerificationDispatcher m_verificationDispatcher;

        public DetectorsClientsManager(IDetectorsClientFactory _detectorsClientFactory, IVerificationDispatcher _verificationDispatcher)
        {
            m_detectorsClients = new Dictionary<Guid, IDetectorsClient>();
            m_detectorClientDataFactory = _detectorsClientFactory;
            m_verificationDispatcher = _verificationDispatcher;
        }

        public List<Guid> GetDetectorsClients()
        {
            return m_detectorsClients.Keys.ToList();
        }

        public IDetectorsClient GetDetectorsClient(Guid _appId)
        {
            IDetectorsClient detectorClient;
            // Get-or-create: the first call for an app id builds and stores a client. Later calls
            // return the same instance until ReleaseClient removes it.
            if (!m_detectorsClients.TryGetValue(_appId, out detectorClient))
            {
                detectorClient = m_detectorClientDataFactory.CreateDetectorsClient(m_verificationDispatcher);
                m_detectorsClients.Add(_appId, detectorClient);
            }

            return detectorClient;
        }

        public void ReleaseClient(Guid _appId)
        {
            IDetectorsClient detectorClient;
            if (!m_detectorsClients.TryGetValue(_appId, out detectorClient))
            {
                AudioServiceLogger.Instance.LogWarningMessage(
                    "Client with " + _appId + " not found." + ServiceLogComponentsMask.Detector, 
                    ServiceLogComponentsMask.AudioService);
            }
            else
            {
                detectorClient.Dispose();
            }

            // Runs in both branches; removing an id that is absent leaves the dictionary
            // unchanged.
            m_detectorsClients.Remove(_appId);
        }

        public void ReleaseAll()
        {
            // ToList takes a snapshot of the keys, because ReleaseClient removes entries and
            // changing a Dictionary while enumerating it throws InvalidOperationException.
            foreach (var applicationId in m_detectorsClients.Keys.ToList())
            {
                ReleaseClient(applicationId);
            }
        }

        public Boolean IsAnyArmed(Guid _detectorId)
        {
            // Passing Guid.Empty asks whether any client has any detector armed. With no clients
            // the result is false.
            return m_detectorsClients.Values.Any(detectorsClient => detectorsClient.IsArmed(_detectorId));
        }
    }
}
