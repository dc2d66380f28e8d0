/*
 * Holds one writable storage and a map of read-only storages keyed by directory kind. Each setter
 * replaces whatever was stored before. The getters give null for anything never set, so callers
 * must set the storages before reading them.
 */
using System.Collections.Generic;
using MiteRia.DataTypes;

namespace MiteRia.StorageControl
{
    /// <summary>
    /// Keeps the service's one writable storage and its read-only storages by kind.
    /// </summary>
    public class StorageProvidersManager : IStorageProvidersManager
    {
        private readonly Dictionary<ImmutableDirType, ImmutableStorageProvider> m_immutableProviders = new Dictionary<ImmutableDirType, ImmutableStorageProvider>();
        private MutableStorageProvider m_mutableProvider;

        public void AddImmutableStorageProvider(ImmutableDirType _dirType, ImmutableStorageProvider _provider)
        {
            // The indexer is used rather than Add, so registering a kind a second time replaces
            // its provider instead of throwing.
            m_immutableProviders[_dirType] = _provider;
        }

        public void SetMutableStorageProvider(MutableStorageProvider _provider)
        {
            m_mutableProvider = _provider;
        }

        public ImmutableStorageProvider GetImmutableStorageProvider(ImmutableDirType _dirType)
        {
            ImmutableStorageProvider provider;
            return m_immutableProviders.TryGetValue(_dirType, out provider) ? provider : null;
        }

        public MutableStorageProvider GetMutableStorageProvider()
        {
            return m_mutableProvider;
        }
    }
}
