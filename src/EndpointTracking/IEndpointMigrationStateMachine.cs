/*
 * Contract that reads and sets an EndpointMigrationState, with a separate boolean query for
 * whether the stream is suspended.
 */
namespace MiteRia.EndpointTracking
{
    public interface IEndpointMigrationStateMachine
    {
        bool IsStreamSuspended();
        EndpointMigrationState GetState();
        void SetState(EndpointMigrationState _state);
    }
}
