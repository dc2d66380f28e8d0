/*
 * Keeps one application's view of detectors: it forwards notification registration and waiting to
 * a status reporter, and records locally which detector ids are armed. The constructor hooks the
 * reporter into the verification dispatcher and Dispose unhooks it, so an instance is live from
 * construction until Dispose. The armed set changes only through SaveArmedState and is read
 * through IsArmed and GetArmedDetectors.
 */
using System;
using System.Collections.Generic;

namespace MiteRia.Detector.DetectorClient
{
    public class DetectorsClient : IDetectorsClient
    {
        /// <summary>
        /// Ids currently armed for this client. Because it is a set, arming the same id twice
        /// stores it once, and disarming an id that is not armed does nothing.
        /// </summary>
        private HashSet<Guid> m_armedDetectors;
        private IDetectorsClientStatusReporter m_detectorsClientStatusReporter;
        private IVerificationDispatcher m_verificationDispatcher;
        private bool m_disposed;

        public DetectorsClient(IVerificationDispatcher _verificationDispatcher,
            IDetectorsClientStatusReporter _detectorsClientStatusReporter)
        {
            m_armedDetectors = new HashSet<Guid>();
            m_verificationDispatcher = _verificationDispatcher;
            m_detectorsClientStatusReporter = _detectorsClientStatusReporter;
            // This registration is undone in Dispose(bool), which removes the same reporter
            // instance from the dispatcher.
            m_verificationDispatcher.AddHandler(m_detectorsClientStatusReporter);
            m_disposed = false;
        }
        
        /// <summary>
        /// Unhooking from the dispatcher and cancelling any pending wait happen on either path.
        /// Clearing the armed set and dropping the reporter happen only when called from Dispose().
        /// m_disposed turns a second call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                m_verificationDispatcher.RemoveHandler(m_detectorsClientStatusReporter);
                m_detectorsClientStatusReporter.CancelWaitForNotificationData();
                if (_disposing)
                {
                    m_armedDetectors.Clear();
                    // After this the forwarding methods below have no reporter, so they must only
                    // be used before Dispose.
                    m_detectorsClientStatusReporter = null;
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void RegisterForDetectorNotifications(Guid _detectorId)
        {
            m_detectorsClientStatusReporter.Register(_detectorId);
        }

        public void UnregisterForDetectorNotifications(Guid _detectorId)
        {
            m_detectorsClientStatusReporter.Unregister(_detectorId);
        }

        public CALRINO_DETECTORAPI_STATUS WaitForNotificationData(ref Guid _detectorId,
                                            ref Calrino_Detector_Engine_Status _detectorEngineStatus)
        {
            return m_detectorsClientStatusReporter.WaitForNotificationData(ref _detectorId, ref _detectorEngineStatus);
        }

        public CALRINO_DETECTORAPI_STATUS CancelWaitForNotificationData()
        {
            return m_detectorsClientStatusReporter.CancelWaitForNotificationData();
        }

        public void SaveArmedState(Guid _detectorId, Boolean _armState)
        {
            if (_armState)
            {
                m_armedDetectors.Add(_detectorId);
                return;
            }

            m_armedDetectors.Remove(_detectorId);
        }

        public Boolean IsArmed(Guid _detectorId)
        {
            Boolean bSuccess = false;
            // Guid.Empty acts as a wildcard. With ids A and B armed, IsArmed(Guid.Empty) is true;
            // with none armed it is false.
            if (_detectorId == Guid.Empty)
            {
                bSuccess = m_armedDetectors.Count > 0;
            }
            else
            {
                bSuccess = m_armedDetectors.Contains(_detectorId);
            }
            return bSuccess;
        }

        public HashSet<Guid> GetArmedDetectors()
        {
            // Returns a copy, so callers can't add or remove entries in the client's own set.
            return new HashSet<Guid>(m_armedDetectors);
        }
    }
}
