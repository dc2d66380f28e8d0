/*
 * Declares the contract for reading, per known mode, the module GUIDs an endpoint supports, filled
 * into a caller-supplied dictionary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FenmeDor.DataTypes;
using MiteRia.Aca.DataTypes;
using MiteRia.Aca.KsProperty;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;

namespace MiteRia.Aca.CapabilityReader
{
    interface ICapabilityReader
    {
        AcaStatus AcaDetectorGetCaps(IKsEndpointProxy _endpointProxy, ref Dictionary<Guid, List<Guid>> _supportedModules);
    }
}
