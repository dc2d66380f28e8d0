namespace MiteRia.Proxy.ClientsCleaner
{
    /// <summary>
    /// Both delegates must be registered before TriggerCleaning; it checks the listed processes and
    /// passes the dead ones to the clear delegate.
    /// </summary>
    public interface IPhantomClientsCleaner
    {
        void RegisterGetRegisteredEventsProcessListDelegate(GetRegisteredEventsProcessListDelegate _getRegisteredEventsProcessListDelegate);
        void RegisterClearPhantomClientsDelegate(ClearPhantomClientsDelegate _clearPhantomClientsDelegate);

        void TriggerCleaning();
    }
}
