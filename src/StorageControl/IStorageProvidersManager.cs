/*
 * Holds immutable storage providers looked up by ImmutableDirType, plus one unkeyed mutable
 * provider that is set and read through separate methods.
 */
using MiteRia.DataTypes;

namespace MiteRia.StorageControl
{
    public interface IStorageProvidersManager
    {
        void AddImmutableStorageProvider(ImmutableDirType _dirType, ImmutableStorageProvider _provider);
        void SetMutableStorageProvider(MutableStorageProvider _provider);

        ImmutableStorageProvider GetImmutableStorageProvider(ImmutableDirType _dirType);
        MutableStorageProvider GetMutableStorageProvider();
    }
}
