/*
 * Declares how a cleaner receives the two delegates it needs and how a cleaning pass is started on
 * demand.
 */
namespace MiteRia.Proxy.ClientsCleaner
{
    public partial interface IPhantomClientsCleaner
    {
        void RegisterGetRegisteredEventsProcessListDelegate(
            GetRegisteredEventsProcessListDelegate _getRegisteredEventsProcessListDelegate);
        void RegisterClearPhantomClientsDelegate(
            ClearPhantomClientsDelegate _clearPhantomClientsDelegate);
        void TriggerCleaning();
    }
}
