/*
 * Thread-safe list used as a queue whose Dequeue lets the front entry decide how much of the list
 * it consumes. All members take the same lock, and Merge runs inside it, so a merge sees a list no
 * other call is changing.
 */
namespace MiteRia.WovNotification {
    using MiteRia.OedNotifications;
    using Logger;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class SmartQueue {
        private List<IMergableNotification> m_notificationList;
        private object m_queueLock = new object();

        public SmartQueue() {
            m_notificationList = new List<IMergableNotification>();
        }

        public bool Dequeue(out IMergableNotification _notification) {
            lock (m_queueLock) {
                if (m_notificationList.Count == 0) {
                    _notification = null;
                    AudioServiceLogger.Instance.LogInfoMessage("Queue is empty.");
                    return false;
                }
                // The returned object is the front entry itself, and its Merge must remove at
                // least that entry. For example, from [S5, S9, K] a speech-position entry removes
                // both speech entries and comes back updated to position 9.
                _notification = m_notificationList.First();
                try {
                    _notification.Merge(ref m_notificationList);
                }
                catch (Exception e) {
                    // If a merge fails the front item is dropped, so the next call moves on to the
                    // following entry.
                    m_notificationList.Remove(_notification);
                    _notification = null;
                    AudioServiceLogger.Instance.LogErrorMessage("Could not deque. Inner msg: \n" + e);
                    return false;
                }
            }
            return true;
        }

        public void Add(IMergableNotification _notification) {
            lock (m_queueLock) {
                m_notificationList.Add(_notification);
            }
        }

        public bool Any() {
            lock (m_queueLock) {
                return m_notificationList.Any();
            }
        }

        public void Clear() {
            lock (m_queueLock) {
                m_notificationList.Clear();
            }
        }
    }
}
