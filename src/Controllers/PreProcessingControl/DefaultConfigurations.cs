/*
 * XML-serialized model of default audio configurations: a root element holds a list of entries.
 * Each entry is selected by configuration type, stage, channel count, pre-processing library file
 * and assistant id, and carries the configuration itself as the element's text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MiteRia.Controllers.PreProcessingControl
{
    [XmlRootAttribute( "AudioServiceDefaultConfiguration" )]
    public class DefaultConfigurations
    {
        [XmlElement( "ConfigurationEntry" )]
        public List<ConfigItem> Entries { get; set; }
    }

    public class ConfigItem
    {
        [XmlIgnore]
        public const int ChannelsCountIrrelevant = -1;

        [XmlAttribute]
        public ConfigType ConfigType { get; set; }

        [XmlAttribute]
        public StageType Stage { get; set; }

        [XmlText]
        public string Configuration { get; set; }

        /// <summary>
        /// Starts as -1 (ChannelsCountIrrelevant), so an entry without a ChannelsCount attribute
        /// deserializes to -1 rather than 0.
        /// </summary>
        [XmlAttribute]
        public int ChannelsCount { get; set; } = ChannelsCountIrrelevant;

        /// <summary>
        /// Pre-processing library the configuration is for.
        /// </summary>
        [XmlAttribute]
        public string PpVendorDllFile { get; set; }

        /// <summary>
        /// Assistant the configuration is for.
        /// </summary>
        [XmlAttribute]
        public System.Guid PaVendorId { get; set; }
    }
}
