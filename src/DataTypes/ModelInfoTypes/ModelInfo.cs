/*
 * Describes one voice model read from XML: its name, language, type, assistant count, the
 * assistants it serves, and a set of file paths and checksums. Text properties start as empty
 * strings and keep that value when the XML leaves an element out. Ordering looks only at PaCount,
 * while equality compares most fields; the repository sorts lists of these by that ordering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MiteRia.DataTypes.ModelInfoTypes
{
    public class ModelInfo : IEquatable<ModelInfo>, IComparable
    {
        [XmlElement("name")]
        public string Name { get; set; } = string.Empty;

        [XmlElement("language")]
        public string Language { get; set; } = string.Empty;

        [XmlElement("type")]
        public string Type { get; set; } = string.Empty;

        [XmlElement("pa_count")]
        public int PaCount { get; set; }

        /// <summary>
        /// Each item is an assistant element inside an assistants wrapper; the constructor's empty
        /// list stays if the wrapper is missing.
        /// </summary>
        [XmlArray("assistants")]
        [XmlArrayItem("assistant")]
        public List<AssistantModelInfo> Assistants { get; set; }

        [XmlElement("amp_path")]
        public string AmpPath { get; set; } = string.Empty;

        [XmlElement("dsp_path")]
        public string DspPath { get; set; } = string.Empty;

        [XmlElement("nrm_path")]
        public string NrmPath { get; set; } = string.Empty;

        [XmlElement("hsc_path")]
        public string HscPath { get; set; } = string.Empty;

        [XmlElement("ehsc_path")]
        public string EhscPath { get; set; } = string.Empty;

        [XmlElement("dsp_md5")]
        public string DspMd5 { get; set; } = string.Empty;

        [XmlElement("hsc_md5")]
        public string HscMd5 { get; set; } = string.Empty;

        [XmlElement("ehsc_md5")]
        public string EhscMd5 { get; set; } = string.Empty;

        public ModelInfo()
        {
            Assistants = new List<AssistantModelInfo>();
        }

        public int CompareTo(object obj)
        {
            // A null or non-ModelInfo argument gives a null PaCount, which makes both lifted
            // comparisons false, so the method returns 0. For PaCount 2 against 3 it returns -1,
            // which puts smaller models first when sorted.
            if (PaCount > (obj as ModelInfo)?.PaCount)
            {
                return 1;
            }

            if (PaCount < (obj as ModelInfo)?.PaCount)
            {
                return -1;
            }

            return 0;
        }

        public override bool Equals(object _obj)
        {
            // Any other type, or null, reaches the typed overload as null and yields false.
            return Equals(_obj as ModelInfo);
        }

        public bool Equals(ModelInfo _other)
        {
            // SequenceEqual uses AssistantModelInfo equality, so list items match on acronym only
            // and their file paths are not compared; a null Assistants on the other model gives
            // false.
            if (ReferenceEquals(this, _other))
            {
                return true;
            }

            // Text fields compare without regard to case, and Assistants is compared item by item
            // in order. HscPath and EhscPath are not part of the comparison.
            return _other != null
                && string.Equals(Name, _other.Name, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(Language, _other.Language, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(Type, _other.Type, StringComparison.InvariantCultureIgnoreCase)
                && PaCount.Equals(_other.PaCount)
                && string.Equals(AmpPath, _other.AmpPath, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(DspPath, _other.DspPath, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(NrmPath, _other.NrmPath, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(DspMd5, _other.DspMd5, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(HscMd5, _other.HscMd5, StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(EhscMd5, _other.EhscMd5, StringComparison.InvariantCultureIgnoreCase)
                && _other.Assistants != null
                && Assistants.SequenceEqual(_other.Assistants);
        }

        public override int GetHashCode()
        {
            // XORs the hash of each field that Equals uses; the text fields use the default
            // case-sensitive string hash, and Assistants contributes the list object's own hash
            // rather than its items' hashes.
            return Name.GetHashCode()
                ^ Language.GetHashCode()
                ^ Type.GetHashCode()
                ^ PaCount.GetHashCode()
                ^ AmpPath.GetHashCode()
                ^ DspPath.GetHashCode()
                ^ NrmPath.GetHashCode()
                ^ DspMd5.GetHashCode()
                ^ HscMd5.GetHashCode()
                ^ EhscMd5.GetHashCode()
                ^ Assistants.GetHashCode();
        }
    }
}
