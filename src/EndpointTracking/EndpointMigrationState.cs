/*
 * Lists the four states an endpoint migration can take, from Initial to Error.
 */
namespace MiteRia.EndpointTracking
{
    public enum EndpointMigrationState
    {
        Initial,
        StreamSuspended,
        StreamResumed,
        Error
    }
}
