/*
 * Maps each supported configuration type to a fixed GUID through a private dictionary, with GetId
 * as the lookup.
 */
using System;
using System.Collections.Generic;

namespace MiteRia.DataTypes.DvTypes
{
    public static class DvConfigIds
    {
        /// <summary>
        /// The three ids differ only in their final byte.
        /// </summary>
        public static readonly Guid NonEchoConfigId = new Guid(0x4A382331, 0x898C, 0x4CD6, 0xB3, 0x66, 0x98, 0xD1, 0x48, 0x03, 0x00, 0x01);
        public static readonly Guid EchoConfigId = new Guid(0x4A382331, 0x898C, 0x4CD6, 0xB3, 0x66, 0x98, 0xD1, 0x48, 0x03, 0x00, 0x02);
        public static readonly Guid RefConfigId = new Guid(0x4A382331, 0x898C, 0x4CD6, 0xB3, 0x66, 0x98, 0xD1, 0x48, 0x03, 0x00, 0x03);

        private static readonly Dictionary<DvConfigType, Guid> Ids = new Dictionary<DvConfigType, Guid>
        {
            { DvConfigType.WovNonEcho, NonEchoConfigId },
            { DvConfigType.WovEcho, EchoConfigId },
            { DvConfigType.WovReference, RefConfigId },
        };

        public static Guid GetId(DvConfigType _configType)
        {
            Guid id;

            // Any type not in the map yields Guid.Empty instead of an exception, so callers must
            // check for that value.
            if (!Ids.TryGetValue(_configType, out id))
            {
                return Guid.Empty;
            }

            return id;
        }
    }
}
