/*
 * Holds the endpoint migration state behind one lock, so every thread reads and writes the same
 * value. Each change is logged with its old and new state, and IsStreamSuspended reads through the
 * same lock.
 */
namespace MiteRia.EndpointTracking
{
    /// <summary>
    /// State of the WoV stream while its endpoint goes away and comes back.
    /// </summary>
    public class EndpointMigrationStateMachine : IEndpointMigrationStateMachine
    {
        private readonly object m_lock = new object();
        private EndpointMigrationState m_state = EndpointMigrationState.Initial;

        public bool IsStreamSuspended()
        {
            return GetState() == EndpointMigrationState.StreamSuspended;
        }

        public EndpointMigrationState GetState()
        {
            lock (m_lock)
            {
                return m_state;
            }
        }

        public void SetState(EndpointMigrationState _state)
        {
            lock (m_lock)
            {
                // Logging inside the lock means the logged old state is the one actually replaced.
                Logger.AudioServiceLogger.Instance.LogInfoMessage($"Endpoint migration state: {m_state} -> {_state}.", Logger.ServiceLogComponentsMask.AudioService);
                m_state = _state;
            }
        }
    }
}
