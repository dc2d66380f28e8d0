/*
 * Contract for a policy that records a migration error code and can be reset.
 */
namespace MiteRia.EndpointTracking
{
    public interface IEndpointMigrationErrorReportingPolicy
    {
        void Reset();
        void SetError(CalrinoAudioTypes.eAudioErrorCodes _errorCode);
    }
}
