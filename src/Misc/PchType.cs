/*
 * Maps a device path to a PchTypes value by finding the first key of HwIds.PlatformHwIds that the
 * path contains, or Unknown when none matches. When several keys match, the dictionary's
 * enumeration order decides which one wins.
 */
using System;
using System.Linq;
using MiteRia.DataTypes.PchType;

namespace MiteRia.Misc
{
    public class PchType
    {
        public static PchTypes GetPchType(string _deviceFullPath)
        {
            var deviceKey = HwIds.PlatformHwIds.Keys
                .FirstOrDefault(hwIdPart => _deviceFullPath.Contains(hwIdPart));

            if (deviceKey != null)
            {
                return HwIds.PlatformHwIds[deviceKey];
            }

            return PchTypes.Unknown;
        }
    }
}
