/*
 * Builds a configurations control from the registry controller and the storage providers it should
 * read from.
 */
using MiteRia.Controllers.RegistryControllers;
using MiteRia.StorageControl;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public interface IPpConfigurationsControlFactory
    {
        IPpConfigurationsControl Create(IAudioRegistryController _controller, IStorageProvidersManager _storageProvidersManager);
    }
}
