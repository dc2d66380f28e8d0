using MiteRia.Controllers.RegistryControllers;
using MiteRia.Logger;

namespace MiteRia.Core.Controllers.RegistryControl
{
    /// <summary>
    /// The core's registry settings and the readers that features use for their own keys.
    /// </summary>
    public interface ICoreRegistryController
    {
        IRegistryReader StateRegistryReader { get; }
        IRegistryReader IoctlRegistryReader { get; }
        IRegistryReader DvdRegistryReader { get; }
        IKeyRegistryEnumerator IoctlRegistryKeyEnumerator { get; }

        string GetServiceBaseDir();
        bool GetLoggingToFileEnabled();
        ServiceLogComponentsMask GetServiceLogComponentsMask();
        int GetServiceLogLevel();
        bool GetSstDetectorsSupport();
    }
}
