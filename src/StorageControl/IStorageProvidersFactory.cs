/*
 * Creates storage providers: immutable ones from an ImmutableDirType and an audio registry
 * controller, and mutable ones from a service handle.
 */
using System;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;

namespace MiteRia.StorageControl
{
    public interface IStorageProvidersFactory
    {
        ImmutableStorageProvider CreateImmutableStorageProvider(ImmutableDirType _type, IAudioRegistryController _registryControl);
        MutableStorageProvider CreateMutableStorageProvider(IntPtr _serviceHandle);
    }
}
