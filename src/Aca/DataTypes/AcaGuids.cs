/*
 * Holds one fixed property-set GUID, built once and exposed through a static read-only property.
 */
using System;

namespace MiteRia.Aca.DataTypes
{
    public class AcaGuids
    {
        public static Guid FenmeDorPropertySetId { get; } = new Guid(0x658ff85c, 0xe7c8, 0x4fc5, 0xa2, 0x57, 0xe9, 0xe5, 0x78, 0xff, 0xfc, 0x8);
    }
}
