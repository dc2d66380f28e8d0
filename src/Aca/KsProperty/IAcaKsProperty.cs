/*
 * Property calls on an endpoint: reading a mode's capabilities into a managed memory region, and
 * arming or disarming a given mode ID, each returning AcaStatus.
 */
using System;
using FenmeDor.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.KsProperty
{
    public interface IAcaKsProperty
    {
        AcaStatus GetAcaModeCapabilities(IKsEndpointProxy _endpointProxy, Guid _mode, out ManagedMemoryRegion _propertyData);

        AcaStatus AcaArm(IKsEndpointProxy _endpointProxy, Guid _modeId);

        AcaStatus AcaDisarm(IKsEndpointProxy _endpointProxy, Guid _modeId);
    }
}
