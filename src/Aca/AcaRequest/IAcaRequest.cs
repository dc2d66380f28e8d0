/*
 * Members shared by logical and physical requests: the target sound, an ID assigned after
 * creation, the owning application, and start and stop control.
 */
using System;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaRequest
    {
        AcaSoundDesc Description { get; }
        uint RequestId { get; }
        Guid AppId { get; }
        void SetRequestId(uint _id);
        AcaStatus Start();
        AcaStatus Stop();
    }
}
