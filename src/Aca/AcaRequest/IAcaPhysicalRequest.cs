/*
 * A request bound to a firmware mode through ModeId; HasReferences reports whether anything still
 * refers to it.
 */
using System;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaPhysicalRequest : IAcaRequest
    {
        Guid ModeId { get; set; }
        bool HasReferences { get; }
    }
}
