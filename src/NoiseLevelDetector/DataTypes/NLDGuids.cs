/*
 * Exposes one fixed GUID as a static read-only property for shared use.
 */
using System;

namespace MiteRia.NoiseLevelDetector.DataTypes
{
    public class NLDGuids
    {
        public static Guid IntelNLDPropertySetId { get; } = new Guid("658FF85C-E7C8-4FC5-A257-E9E578FFFC08");
    }
}
