/*
 * Points the device-interface registry reader at one fixed interface GUID and interface name.
 */
using System;

namespace MiteRia.Controllers.RegistryControllers
{
    public class OedInterfaceRegistryReader : DeviceInterfaceRegistryReader
    {
        public OedInterfaceRegistryReader() : base(new Guid("D562B888-CF36-4c54-841D-10FF7BFF4F60"),
            "IntelApp2AudioDSPIface")
        {
        }
    }
}
