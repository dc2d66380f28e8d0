/*
 * Exposes a single fixed vendor GUID as a shared read-only value.
 */
using System;

namespace MiteRia.DataTypes.DvTypes
{
    public static class VaVendorIds
    {
        public static readonly Guid Intel = new Guid(0x70FC3A9A, 0xD1BE, 0x43F6, 0x97, 0x2C, 0x62, 0xC9, 0x06, 0x2E, 0x26, 0x07);
    }
}
