/*
 * Declares typed registry reads that fall back to a caller's default value. Each pair of overloads
 * either takes an optional subkey or reports through _isDefault whether the default was used.
 */
namespace MiteRia.Controllers.RegistryControllers
{
    /// <summary>
    /// Generic read access to registry
    /// </summary>
    public interface IRegistryReader
    {
        T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, string _subKey = "");
        T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, out bool _isDefault);
        string GetRegistryKeyPathValue(string _valueName, string _defaultValue, string _subKey = "");
        string GetRegistryKeyPathValue(string _valueName, string _defaultValue, out bool _isDefault);
    }
}
