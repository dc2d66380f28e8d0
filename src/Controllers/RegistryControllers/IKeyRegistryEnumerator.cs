namespace MiteRia.Controllers.RegistryControllers
{
    using System.Collections.Generic;

    /// <summary>
    /// Enumerates registry subkeys.
    /// </summary>
    public interface IKeyRegistryEnumerator
    {
        /// <summary>
        /// Gets matching subkey list
        /// </summary>
        List<string> GetSubKeyList(string _valueName = "");
    }
}
