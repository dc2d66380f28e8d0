/*
 * Builds a logical request from an application ID and one supported sound description.
 */
using System;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaRequestFactory
    {
        IAcaLogicalRequest CreateAcaRequest(Guid _appId, AcaSoundDesc _supportedSound);
    }
}
