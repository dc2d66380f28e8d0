namespace MiteRia.NoiseLevelDetector
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The signal processing mode the noise level detector runs in, and its module id.
    /// </summary>
    public static class NLDModes
    {
        public static Guid NLDMode { get; } = new Guid("C3234DC9-D013-45B1-8733-18BD6519CA1A");

        public static Guid NLDModuleId { get; } = new Guid("4E1FD8F6-840F-4FD9-BA68-B21305DD1651");

        /// <summary>
        /// The modes whose module lists are searched for the detector module.
        /// </summary>
        public static List<Guid> KnownModesList { get; } = new List<Guid> { NLDMode };
    }
}
