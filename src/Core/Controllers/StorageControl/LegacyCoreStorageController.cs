/*
 * Supplies the core's mutable and immutable storage providers, both rooted at the process's
 * current working directory as it is at construction; the immutable provider is also given the
 * fixed name "Core".
 */
namespace MiteRia.Core.Controllers.StorageControl
{
    using MiteRia.StorageControl;

    public sealed class LegacyCoreStorageController : ICoreStorageController
    {
        public LegacyCoreStorageController()
        {
            MutableStorage = new MutableStorageProvider(System.Environment.CurrentDirectory);
            ImmutableStorage = new ImmutableStorageProvider(System.Environment.CurrentDirectory, "Core");
        }

        public MutableStorageProvider MutableStorage { get; }

        public ImmutableStorageProvider ImmutableStorage { get; }
    }
}
