/*
 * Migrates from Hpal to Lpal and can revert that migration.
 */
namespace MiteRia.Core.Controllers.EndpointControl
{
    public interface ICoreEndpointActionController
    {
        void MigrateHpalToLpal();
        void RevertHpal2LpalMigration();
    }
}
