/*
 * Tracks each app's logical sound-detection requests, the physical requests they share (one per
 * sound description), and each app's notification handle and process id, all under one lock.
 * AddRequest pairs a logical request with an existing or newly built physical request, and keeps
 * both only if the start succeeds. Every stop path (RemoveRequest, Dispose and the cleaner's
 * ClearPhantomClients) goes through StopAndRemove, which drops the physical request once it has no
 * reference left. Detections come in through UpdateRequestData, are read through QueryRequestData
 * and are dropped through ClearRequestData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaStreamManagement;
using MiteRia.Logger;
using MiteRia.Proxy.ClientsCleaner;

namespace MiteRia.Aca.AcaRequest
{
    /// <summary>
    /// Keeps the apps' logical requests, the physical request each shares with the other apps
    /// detecting the same sound, and the notification handle and process id of each app. The
    /// requests of an app whose process has ended are removed by the phantom clients cleaner.
    /// </summary>
    public class AcaRequestManager : IAcaRequestManager, IDisposable
    {
        /// <summary>
        /// Guards every collection and the id counter. Each public method and both cleaner
        /// callbacks take it; StopAndRemove relies on its callers holding it.
        /// </summary>
        private readonly object m_lock = new object();
        private IAcaStreamController m_streamController;
        private IPhantomClientsCleaner m_phantomClientsCleaner;
        private List<IAcaLogicalRequest> m_logicalRequests = new List<IAcaLogicalRequest>();
        /// <summary>
        /// AddRequest builds a physical request only when no kept one has an equal Description, so
        /// each description appears here at most once.
        /// </summary>
        private List<IAcaPhysicalRequest> m_physicalRequests = new List<IAcaPhysicalRequest>();
        private Dictionary<Guid, EventWaitHandle> m_eventHandles = new Dictionary<Guid, EventWaitHandle>();
        /// <summary>
        /// Filled by SetPid apart from the handles; the cleaner sees a pid only while its app also
        /// has a handle.
        /// </summary>
        private Dictionary<Guid, uint> m_pids = new Dictionary<Guid, uint>();
        /// <summary>
        /// One counter for both physical and logical ids, pre-incremented, so the first id handed
        /// out is 1.
        /// </summary>
        private uint m_lastRequestId;

        public AcaRequestManager(IAcaStreamController _streamController, IPhantomClientsCleaner _phantomClientsCleaner)
        {
            m_streamController = _streamController;
            m_phantomClientsCleaner = _phantomClientsCleaner;
            // The cleaner calls back through these two delegates; both take m_lock themselves.
            m_phantomClientsCleaner.RegisterGetRegisteredEventsProcessListDelegate(GetRegisteredEventsProcessList);
            m_phantomClientsCleaner.RegisterClearPhantomClientsDelegate(ClearPhantomClients);
        }

        public List<IAcaRequest> GetRequests()
        {
            lock (m_lock)
            {
                // Returns a new list, logical requests first and then physical ones, so callers
                // can enumerate it after the lock is released.
                return m_logicalRequests.Cast<IAcaRequest>().Concat(m_physicalRequests).ToList();
            }
        }

        /// <summary>
        /// Removes a request that ends itself (see SeppukuDelegate); false if it was not kept here.
        /// </summary>
        public bool SeppukuMethod(IAcaRequest _request)
        {
            lock (m_lock)
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Removing {_request}", ServiceLogComponentsMask.Aca);
                // The physical list is tried only when the request is not logical or was not in
                // the logical list. The request is not stopped and no other collection changes.
                return (_request is IAcaLogicalRequest logical && m_logicalRequests.Remove(logical)) ||
                       (_request is IAcaPhysicalRequest physical && m_physicalRequests.Remove(physical));
            }
        }

        /// <summary>
        /// Gives the request its id and the physical request of its sound (a new one when no app
        /// detects it yet) and starts it; it is kept only when it started.
        /// </summary>
        public AcaStatus AddRequest(IAcaLogicalRequest _request)
        {
            lock (m_lock)
            {
                // A duplicate gets no id and does not start.
                if (m_logicalRequests.Contains(_request))
                {
                    return AcaStatus.AcaStatusRequestAlreadyExists;
                }

                // Sharing is decided by Description.Equals, so apps asking for equal descriptions
                // use one physical request.
                var physicalRequest = m_physicalRequests.FirstOrDefault(request => request.Description.Equals(_request.Description));
                var isNewPhysicalRequest = physicalRequest == null;
                if (isNewPhysicalRequest)
                {
                    physicalRequest = new AcaPhysicalRequest(_request.Description, m_streamController);
                    // The physical id is drawn first. With the counter at 4, a new pair gets
                    // physical 5 and logical 6; a reused physical request leaves the logical id at
                    // 5.
                    physicalRequest.SetRequestId(++m_lastRequestId);
                }

                // The id is taken even if Start fails, so failed adds still use up ids.
                _request.SetRequestId(++m_lastRequestId);
                _request.AssignPhysicalRequest(physicalRequest);
                // Covers apps that registered their handle before adding; SetEventHandle covers
                // the other order.
                if (m_eventHandles.TryGetValue(_request.AppId, out var eventHandle))
                {
                    _request.SetEventWaitHandle(eventHandle);
                }

                var status = _request.Start();
                // On failure neither list changes, so a newly built physical request is discarded
                // while a shared one stays as it was.
                if (status == AcaStatus.AcaStatusSuccess)
                {
                    m_logicalRequests.Add(_request);
                    if (isNewPhysicalRequest)
                    {
                        // Only a new physical request is added, which keeps each description
                        // unique in the list.
                        m_physicalRequests.Add(physicalRequest);
                    }
                }
                return status;
            }
        }

        public AcaStatus RemoveRequest(Guid _appId, uint _requestId)
        {
            lock (m_lock)
            {
                // Matching the app id as well means one app cannot remove another app's request by
                // its id.
                var request = m_logicalRequests.FirstOrDefault(r => r.AppId == _appId && r.RequestId == _requestId);
                if (request == null)
                {
                    return AcaStatus.AcaStatusRequestNotFound;
                }
                return StopAndRemove(request);
            }
        }

        /// <summary>
        /// The first detection kept for one of the app's requests.
        /// </summary>
        public AcaStatus QueryRequestData(Guid _appId, out IAcaDetectionDetails _detectionDetails)
        {
            lock (m_lock)
            {
                var requests = m_logicalRequests.Where(r => r.AppId == _appId).ToList();
                // List order is insertion order, so the earliest added request holding a detection
                // wins. The out value is set (null) even when nothing is found.
                _detectionDetails = requests.Select(r => r.GetDetectionDataDetails()).FirstOrDefault(d => d != null);
                // Not found takes precedence over no detection.
                if (!requests.Any())
                {
                    return AcaStatus.AcaStatusRequestNotFound;
                }
                return _detectionDetails == null ? AcaStatus.AcaStatusNoDetection : AcaStatus.AcaStatusSuccess;
            }
        }

        /// <summary>
        /// Drops the app's kept detection of the sound given (the app has read it).
        /// </summary>
        public void ClearRequestData(Guid _appId, IAcaDetectionDetails _detectionDetails)
        {
            lock (m_lock)
            {
                // Matches on the sound of the kept detection; requests with none are skipped by
                // the ?. and only the first match is cleared.
                var request = m_logicalRequests.FirstOrDefault(r => r.AppId == _appId &&
                    r.GetDetectionDataDetails()?.AcaDetectionData.AcousticSound == _detectionDetails.AcaDetectionData.AcousticSound);
                request?.SetDetectionDataDetails(null);
            }
        }

        /// <summary>
        /// Hands a verified detection to every running request of the sound and signals its app.
        /// </summary>
        public AcaStatus UpdateRequestData(Guid _moduleId, Guid _soundId, IAcaDetectionDetails _acaDetectionDataDetails)
        {
            lock (m_lock)
            {
                // Only requests whose shared physical request still has references receive the
                // detection; all of them get the same details object.
                var requests = m_logicalRequests.Where(r => r.Description.ModuleId == _moduleId &&
                    r.Description.SoundId == _soundId && r.PhysicalRequest.HasReferences).ToList();
                foreach (var request in requests)
                {
                    request.SetDetectionDataDetails(_acaDetectionDataDetails);
                    request.SetEvent();
                }
                return requests.Any() ? AcaStatus.AcaStatusSuccess : AcaStatus.AcaStatusRequestNotFound;
            }
        }

        public AcaStatus SetEventHandle(Guid _appGuid, EventWaitHandle _eventHandle)
        {
            lock (m_lock)
            {
                // A second registration is refused and the first handle stays.
                if (m_eventHandles.ContainsKey(_appGuid))
                {
                    return AcaStatus.NotificationHandleAlreadyRegistered;
                }
                m_eventHandles[_appGuid] = _eventHandle;
                // Requests added before the handle existed get it now.
                m_logicalRequests.Where(r => r.AppId == _appGuid).ToList().ForEach(r => r.SetEventWaitHandle(_eventHandle));
            }
            // Runs after the lock is released; the cleaner's callbacks take m_lock on their own.
            m_phantomClientsCleaner.TriggerCleaning();
            return AcaStatus.AcaStatusSuccess;
        }

        public AcaStatus RemoveEventHandle(Guid _appGuid)
        {
            lock (m_lock)
            {
                if (!m_eventHandles.Remove(_appGuid))
                {
                    return AcaStatus.NotificationHandleNotRegistered;
                }
                // Dropping the pid too takes the app out of the cleaner's list; its requests stay
                // kept but lose their handle.
                m_pids.Remove(_appGuid);
                m_logicalRequests.Where(r => r.AppId == _appGuid).ToList().ForEach(r => r.SetEventWaitHandle(null));
                return AcaStatus.AcaStatusSuccess;
            }
        }

        public void SetPid(Guid _appId, uint _pid)
        {
            lock (m_lock)
            {
                // Overwrites any earlier pid of the app.
                m_pids[_appId] = _pid;
            }
        }

        /// <summary>
        /// Stops every request, so the device is left unarmed.
        /// </summary>
        public void Dispose()
        {
            lock (m_lock)
            {
                // Copied first because StopAndRemove removes from m_logicalRequests during the
                // walk; physical requests go as their last logical one stops.
                m_logicalRequests.ToList().ForEach(r => StopAndRemove(r));
                m_eventHandles.Clear();
                m_pids.Clear();
            }
        }

        private AcaStatus StopAndRemove(IAcaLogicalRequest _request)
        {
            // Removal happens whatever Stop returns; the status is only logged and returned.
            var status = _request.Stop();
            m_logicalRequests.Remove(_request);
            // Checked after Stop, so the physical request is dropped only when this was its last
            // user.
            if (!_request.PhysicalRequest.HasReferences)
            {
                m_physicalRequests.Remove(_request.PhysicalRequest);
            }
            AudioServiceLogger.Instance.LogInfoMessage($"Stopped {_request} Status: {status}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        private List<uint> GetRegisteredEventsProcessList()
        {
            lock (m_lock)
            {
                // Distinct because several apps can report the same process.
                return m_pids.Where(kvp => m_eventHandles.ContainsKey(kvp.Key)).Select(kvp => kvp.Value).Distinct().ToList();
            }
        }

        private void ClearPhantomClients(List<uint> _inactivePids)
        {
            lock (m_lock)
            {
                // Copied so m_pids can be changed in the loop. Every app whose pid ended is
                // cleaned, including several apps that share one pid.
                foreach (var appId in m_pids.Where(kvp => _inactivePids.Contains(kvp.Value)).Select(kvp => kvp.Key).ToList())
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"Removing requests of ended app {appId}.", ServiceLogComponentsMask.Aca);
                    m_logicalRequests.Where(r => r.AppId == appId).ToList().ForEach(r => StopAndRemove(r));
                    m_eventHandles.Remove(appId);
                    m_pids.Remove(appId);
                }
            }
        }
    }
}
