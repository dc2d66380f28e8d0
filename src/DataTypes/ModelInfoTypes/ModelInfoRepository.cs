/*
 * Loads the whole model catalogue from an XML file whose root is models, with each model element
 * directly beneath it, and answers queries over the loaded list. Lookups match acronyms and
 * languages ignoring case.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace MiteRia.DataTypes.ModelInfoTypes
{
    [XmlRoot("models")]
    public class ModelInfoRepository
    {
        [XmlElement("model")]
        public List<ModelInfo> ModelInfoList { get; set; }
        public ModelInfoRepository()
        {
            ModelInfoList = new List<ModelInfo>();
        }

        public static ModelInfoRepository GetModelInfoRepository(string _pathToModelMetadataXml)
        {
            // The file must exist, because FileMode.Open throws otherwise, and the stream is
            // closed once deserialising ends.
            using (var reader = new FileStream(_pathToModelMetadataXml, FileMode.Open, FileAccess.Read))
            {
                var serializer = new XmlSerializer(typeof(ModelInfoRepository));
                return serializer.Deserialize(reader) as ModelInfoRepository;
            }
        }

        public List<ModelInfo> GetModelInfoList(List<string> _acronyms, string _language, string _type)
        {
            // Distinct here is case-sensitive while the match below ignores case, so a request for
            // A and a counts two acronyms that the intersection can never reach, and no model is
            // returned.
            List<string> acronyms = _acronyms.Distinct().ToList();
            var modelInfos = ModelInfoList.Where(
                (ModelInfo model) =>
                {
                    // A model passes when every requested acronym is among its own, and extra
                    // assistants are allowed. For a request of A and B, a model listing A, B and C
                    // intersects to two and matches, but one listing only A does not.
                    return model.Language.Equals(_language, System.StringComparison.InvariantCultureIgnoreCase)
                        && model.Type.Equals(_type, System.StringComparison.InvariantCultureIgnoreCase)
                        && model.Assistants
                            .Select((AssistantModelInfo assistant) => assistant.PaAcronym)
                            .Distinct()
                            .Intersect(acronyms, System.StringComparer.InvariantCultureIgnoreCase)
                            .Count()
                            .Equals(acronyms.Count);
                }).ToList();
            // Sorting uses ModelInfo.CompareTo, so models with fewer assistants come first.
            modelInfos.Sort();

            return modelInfos;
        }

        public List<string> GetAssistants()
        {
            // Each single-assistant model must list at least one assistant, or First throws;
            // Distinct then drops acronyms that repeat in any case.
            return ModelInfoList
                .Where((ModelInfo model) => model.PaCount.Equals(1))
                .Select((ModelInfo model) => model.Assistants.First())
                ?.Distinct()
                ?.Select((AssistantModelInfo assistant) => assistant.PaAcronym)?.ToList();
        }

        public List<string> GetLanguages(string _assistant)
        {
            // Languages are de-duplicated case-sensitively, so spellings that differ only in case
            // are both returned.
            return ModelInfoList
                .Where((ModelInfo model) => model.Assistants
                    .Select((AssistantModelInfo assistant) => assistant.PaAcronym)
                    .Contains(_assistant, System.StringComparer.InvariantCultureIgnoreCase)
                    )
                .Select((ModelInfo model) => model.Language)
                .Distinct()
                .ToList();
        }
    }
}
