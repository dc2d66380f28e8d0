namespace MiteRia.Proxy.ClientsCleaner
{
    /// <summary>
    /// Both delegates must be registered before TriggerCleaning; it checks the listed processes and
    /// passes the dead ones to the clear delegate.
    /// </summary>
    public partial interface IPhantomClientsCleaner
    {
    }
}
