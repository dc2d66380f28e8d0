/*
 * Describes one assistant in a model's XML metadata, mapping four elements to string properties.
 * Identity rests on PaAcronym alone, compared with the invariant culture ignoring case, so
 * equality, ordering and hashing all agree on it.
 */
using System;
using System.Xml.Serialization;

namespace MiteRia.DataTypes.ModelInfoTypes
{
    public class AssistantModelInfo : IEquatable<AssistantModelInfo>, IComparable
    {
        [XmlElement("paAcronym")]
        public string PaAcronym { get; set; }

        [XmlElement("phm_path")]
        public string PhmPath { get; set; }

        [XmlElement("threshold_path")]
        public string TresholdPath { get; set; }

        [XmlElement("eth_path")]
        public string EthPath { get; set; }

        public int CompareTo(object obj)
        {
            // An argument that is not an AssistantModelInfo counts as a null acronym, which
            // string.Compare orders first, so a non-null acronym compares greater.
            return string.Compare(PaAcronym, (obj as AssistantModelInfo)?.PaAcronym, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(object _obj)
        {
            // A plain string is also accepted and matched against the acronym directly.
            if (_obj is string)
            {
                return string.Equals(PaAcronym, _obj as string, StringComparison.InvariantCultureIgnoreCase);
            }

            return Equals(_obj as AssistantModelInfo);
        }

        public bool Equals(AssistantModelInfo _other)
        {
            if (ReferenceEquals(this, _other))
            {
                return true;
            }

            return _other != null && string.Equals(PaAcronym, _other.PaAcronym, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // The hash ignores case, matching equality; a null acronym hashes to zero.
            return PaAcronym == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(PaAcronym);
        }

        public override string ToString()
        {
            // Returns null when no acronym was read.
            return PaAcronym;
        }
    }
}
