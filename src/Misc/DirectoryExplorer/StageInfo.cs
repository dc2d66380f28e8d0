using System.Collections.Generic;
using MiteRia.DataTypes;

namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// The part of a model file name that names the configuration stage the file is for, e.g.
    /// "en-US_LP" in a low power stage file.
    /// </summary>
    public static class StageInfo
    {
        public static readonly Dictionary<ConfigurationStage, string> Suffixes = new Dictionary<ConfigurationStage, string>
        {
            { ConfigurationStage.UltraLowPower, "ULP" },
            { ConfigurationStage.LowPower, "LP" },
            { ConfigurationStage.HighPower, "HP" },
            { ConfigurationStage.ExclusiveMode, "EX" }
        };
    }
}
