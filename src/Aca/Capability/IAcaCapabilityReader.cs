/*
 * Reads detector capabilities from an endpoint into a map from module ID to a GUID list; the ref
 * parameter lets the reader fill or replace the caller's dictionary.
 */
using System;
using System.Collections.Generic;
using FenmeDor.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.Capability
{
    public interface IAcaCapabilityReader
    {
        AcaStatus AcaDetectorGetCaps(IKsEndpointProxy _endpointProxy,
            ref Dictionary<Guid, List<Guid>> _supportedModules);
    }
}
