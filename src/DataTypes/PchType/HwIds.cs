/*
 * Holds a static table that maps controller device-ID strings to platform values. Callers look up
 * an exact key to get the platform for a detected controller. Several IDs map to the same
 * platform, so the mapping runs many to one and cannot be reversed without losing entries.
 */
using System.Collections.Generic;

namespace MiteRia.DataTypes.PchType
{
    /// <summary>
    /// Each supported DeviceID must be included here 
    /// </summary>
    public static class HwIds
    {
        /// <summary>
        /// The default string comparer is ordinal and case-sensitive, so a lookup key must match
        /// exactly, including the upper-case hex digits. Readonly fixes only the reference, so
        /// entries can still be added or changed at run time. The initializer calls Add, so a
        /// repeated key would throw when the class is first initialized.
        /// </summary>
        public static readonly Dictionary<string, PchTypes> PlatformHwIds = new Dictionary<string, PchTypes>
        {
            {"CTLR_DEV_3198", PchTypes.GeminiLake},
            {"CTLR_DEV_9D70", PchTypes.KabyLake},
            {"CTLR_DEV_9D71", PchTypes.KabyLake},
            {"CTLR_DEV_A171" , PchTypes.KabyLake},
            {"CTLR_DEV_A2F0" , PchTypes.KabyLake},
            {"CTLR_DEV_9DC8",PchTypes.CanonLake },
            {"CTLR_DEV_A348", PchTypes.CanonLake},
            {"CTLR_DEV_34C8", PchTypes.IceLake },
            {"CTLR_DEV_38C8", PchTypes.IceLake },
            {"CTLR_DEV_38CB", PchTypes.IceLake },
            {"CTLR_DEV_98C8", PchTypes.LakeField },
            {"CTLR_DEV_A0C8", PchTypes.TigerLake },
            {"CTLR_DEV_4B55", PchTypes.ElkhartLake },
            {"CTLR_DEV_7A48", PchTypes.AlderLake },
            {"CTLR_DEV_7A4A", PchTypes.AlderLake },
            {"CTLR_DEV_7A4C", PchTypes.AlderLake },
            {"CTLR_DEV_7A4E", PchTypes.AlderLake },
            {"CTLR_DEV_7E28", PchTypes.MeteorLake },
            {"CTLR_DEV_7E29", PchTypes.MeteorLake },
            {"CTLR_DEV_7E2A", PchTypes.MeteorLake },
            {"CTLR_DEV_7E2B", PchTypes.MeteorLake },
            {"CTLR_DEV_7E2C", PchTypes.MeteorLake },
            {"CTLR_DEV_7E2D", PchTypes.MeteorLake },
            {"CTLR_DEV_7E2E", PchTypes.MeteorLake },
            {"CTLR_DEV_7E2F", PchTypes.MeteorLake }
        };
    }
}
