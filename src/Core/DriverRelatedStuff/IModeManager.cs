/*
 * Hands out mode IDs per module from the capabilities given to Initialize; AssignMode's bool
 * reports whether an ID was produced, and FreeMode gives one back.
 */
using System;
using System.Collections.Generic;

namespace MiteRia.Core.DriverRelatedStuff
{
    public interface IModeManager
    {
        bool AssignMode(Guid _moduleId, out Guid _modeId);
        void FreeMode(Guid _moduleId, Guid _modeId);
        void Initialize(Dictionary<Guid, List<Guid>> _modeCapabilities);
    }
}
