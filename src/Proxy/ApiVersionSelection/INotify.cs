/*
 * Notification contract with a plain Notify, a Notify that names the type, calling method and
 * parameters, and trigger registration.
 */
namespace MiteRia.Proxy.ApiVersionSelection
{
    public interface INotify
    {
        void Notify();
        void Notify(string _typeName, string _callingMethodName, params string[] _parameterNames);
        void RegisterTrigger(object _tiriggerObject);
    }
}
