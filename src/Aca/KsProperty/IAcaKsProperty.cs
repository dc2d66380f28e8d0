using System;
using FenmeDor.DataTypes;
using MiteRia.DataTypes;

namespace MiteRia.Aca.KsProperty
{
    /// <summary>
    /// Arm and disarm work per endpoint and per mode ID, which links to the modes handed out by
    /// IModeManager.
    /// </summary>
    public interface IAcaKsProperty
    {
        AcaStatus GetAcaModeCapabilities(EndpointProxy _endpointProxy, Guid _mode, out ManagedMemoryRegion _propertyData);

        AcaStatus AcaArm(EndpointProxy _endpointProxy, Guid _modeId);

        AcaStatus AcaDisarm(EndpointProxy _endpointProxy, Guid _modeId);
    }
}
