/*
 * Fans each verification status out to the registered handlers. The list is copied under the lock
 * and the handlers run outside it. A handler may therefore add or remove handlers during a
 * dispatch, and the change applies from the next status on. A handler added twice is called twice.
 */
using System.Collections.Generic;
using MiteRia.Detector.DetectorClient;
using static MiteRia.DetectionVerification.DvdTypes;

namespace MiteRia.Detector
{
    /// <summary>
    /// Hands every verification status to each handler added, in the order they were added.
    /// </summary>
    public class VerificationDispatcher : IVerificationDispatcher
    {
        private readonly object m_lock = new object();
        private readonly List<IVerificationHandler> m_handlers = new List<IVerificationHandler>();

        public void HandleNewStatus(Calrino_DV_Detector_Status _detectorStatus)
        {
            IVerificationHandler[] handlers;
            lock (m_lock)
            {
                // Copying lets a slow handler run without blocking AddHandler or RemoveHandler.
                handlers = m_handlers.ToArray();
            }

            foreach (var handler in handlers)
            {
                handler.ReportStatus(_detectorStatus);
            }
        }

        public void AddHandler(IVerificationHandler _verificationHandler)
        {
            lock (m_lock)
            {
                m_handlers.Add(_verificationHandler);
            }
        }

        public void RemoveHandler(IVerificationHandler _verificationHandler)
        {
            lock (m_lock)
            {
                // Removes only the first occurrence. Removing a handler that is not registered
                // does nothing.
                m_handlers.Remove(_verificationHandler);
            }
        }
    }
}
