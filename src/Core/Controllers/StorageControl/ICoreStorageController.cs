namespace MiteRia.Core.Controllers.StorageControl
{
    using MiteRia.StorageControl;

    /// <summary>
    /// Interface for Storage controller used for single persistence in AudioService.
    /// AudioService has two persistent storage folders
    /// 1) C:\ProgramData\Intel\Audio\audiosvc (used by KS drivers in Data attribute)
    ///    All files stored here are expected to have also SDDL security bindings imported)
    /// 2) C:\Windows\ServiceProfiles\LocalSystem\AppData\LocalLow\Intel\Audio (used by app bplat components)
    /// Storage Controller provides a way to access to both folders. 
    /// Most AudioService would use only the second one. Those components will get "Mutable Storage Provider"
    /// Components communicating using 64-bit data link require Storage files in the first folder (ModelEndpointAdapter)
    /// Those components, so-called "Immutable Components", would also get MutableStorage, just for their own work.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly",
        MessageId = "Model", Justification = "KS Driver and Control Panel Component naming convention")]
    public interface ICoreStorageController
    {
        /// <summary>
        /// Most components use MutableStorage.
        /// </summary>
        MutableStorageProvider MutableStorage { get; }

        /// <summary>
        /// This "proces" storage is provided for ModelEndpointAdapter 64-bit with 1000000000 folder
        /// </summary>
        ImmutableStorageProvider ImmutableStorage { get; }

    }
}
