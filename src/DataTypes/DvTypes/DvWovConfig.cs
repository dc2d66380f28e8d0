/*
 * Collects the configuration entries for one assistant and joins their serialised records, in list
 * order, into one byte sequence; GetBlob is lazy, so it reflects the list at the time it is
 * enumerated.
 */
using System.Collections.Generic;
using System.Linq;

using MiteRia.MultiPa;

namespace MiteRia.DataTypes.DvTypes
{
    public class DvWovConfig
    {
        public PersonalAssistant Assistant { get; }
        public List<DvConfigEntry> DvConfigEntries { get; set; }

        public DvWovConfig(PersonalAssistant _assistant)
        {
            Assistant = _assistant;
            DvConfigEntries = new List<DvConfigEntry>();
        }

        public IEnumerable<byte> GetBlob()
        {
            return DvConfigEntries.SelectMany(entry => entry.ToByteArray());
        }
    }
}
