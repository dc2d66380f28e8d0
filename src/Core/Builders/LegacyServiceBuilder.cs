/*
 * Supplies the legacy registry and storage controllers to the ServiceBuilder. Building the
 * registry controller also creates and initializes the core's IOCTL manager, because the registry
 * readers need the Oed device path it provides.
 */
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Core.Controllers.StorageControl;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;
using MiteRia.Controllers.IoctlControl;

namespace MiteRia.Core.Builders
{
    public class LegacyServiceBuilder : ServiceBuilder
    {
        #region Methods

        protected override ICoreRegistryController BuildRegistryControllerMethod()
        {
            m_serviceCore.IoctlManager = new IoctlManager(new IoctlControlFactory());
            // Initialize is called before GetIoctlControl below, so the manager is set up before
            // the Oed control is looked up.
            m_serviceCore.IoctlManager.Initialize();
            var ioctlRegistryReader = new IoctlRegistryReaderIsolation(m_serviceCore.IoctlManager.GetIoctlControl(IoctlControlType.Oed).GetDevicePath());
            // The single isolation reader fills both the second and fourth constructor slots, so
            // those two share one instance.
            return new CoreRegistryController(new RegistryReaderLegacy(), ioctlRegistryReader, new DvdInterfaceRegistryReader(), ioctlRegistryReader);
        }

        protected override ICoreStorageController BuildStorageControllerMethod()
        {
            return new LegacyCoreStorageController();
        }

        #endregion
    }
}
