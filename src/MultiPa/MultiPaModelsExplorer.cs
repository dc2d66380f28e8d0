/*
 * Locates multi-PA model files for one configuration stage. The constructor records the expected
 * extension for each model file and then calls MapFiles. MapFiles takes the acoustic model from
 * the stage's files and the constraints file from two directory levels above the models path.
 * AreMultiPaModelsAvailable probes each assistant's subdirectory and caches it in m_paModels. The
 * assistant overload of GetFilePath answers only for assistants already cached, so availability
 * must be checked before paths are read.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Misc.DirectoryExplorer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MiteRia.MultiPa
{
    /// <summary>
    /// Represents implementation of the MultiPa Models directory explorer.
    /// </summary>
    public class MultiPaModelsExplorer : ModelsDirectoryExplorerTemplate<MultiPaModelsExplorer.ModelFile>, IMultiPaModelsExplorer
    {
        /// <summary>
        /// Holds one explorer per assistant. An entry exists only for an assistant whose
        /// subdirectory was found valid, so later availability checks skip the probe.
        /// </summary>
        private Dictionary<PersonalAssistant, MultiPaModelsDirectory> m_paModels;

        public MultiPaModelsExplorer(string _multiPaModelsPath, ConfigurationStage _stage)
            : base(_multiPaModelsPath, _stage)
        {
            // The descriptions must be filled before MapFiles runs, because MapFiles reads each
            // model file's entry through GetFileInfo.
            m_descriptions = new Dictionary<ModelFile, ModelFileInfo>();
            m_descriptions.Add(ModelFile.Acoustic, new ModelFileInfo(".amp", true));
            m_descriptions.Add(ModelFile.Constraints, new ModelFileInfo(".conf", true));

            m_paModels = new Dictionary<PersonalAssistant, MultiPaModelsDirectory>();

            MapFiles();
        }

        public bool AreMultiPaModelsAvailable(PersonalAssistant _assistant)
        {
            if (IsDirectoryValid())
            {
                if (m_paModels.ContainsKey(_assistant))
                {
                    return true;
                }
                else
                {
                    //initialize new subdirectory explorer for given assistant
                    var paModelsDirectory = new MultiPaModelsDirectory(m_dirPath.FullName, _assistant.Acronym, Stage);
                    // Only a valid subdirectory is cached. An invalid one is built and probed
                    // again on every call for that assistant.
                    if (paModelsDirectory.IsDirectoryValid())
                    {
                        m_paModels.Add(_assistant, paModelsDirectory);
                        return true;
                    }
                }
            }

            return false;
        }

        public string GetFilePath(PersonalAssistant _assistant, Misc.DirectoryExplorer.MultiPaModelsDirectory.ModelFile _file)
        {
            // Returns an empty string for an assistant that no earlier successful
            // AreMultiPaModelsAvailable call has cached, even if its models exist on disk.
            if (m_paModels.ContainsKey(_assistant))
            {
                return m_paModels[_assistant].GetFilePath(_file);
            }

            return string.Empty;
        }

        protected override void MapFiles()
        {
            var paDirs = GetStageFiles();

            foreach (ModelFile modelFile in Enum.GetValues(typeof(ModelFile)))
            {
                FileInfo foundFile = null;
                var modelFileInfo = GetFileInfo(modelFile);

                if(modelFile == ModelFile.Constraints)
                {
                    // The constraints file is found by its .conf extension in the grandparent of
                    // the models directory, not among the stage files. If several match, the first
                    // one returned wins.
                    foundFile = m_dirPath.Parent.Parent.GetFiles("*.conf").FirstOrDefault();
                }
                else
                {
                    foundFile = paDirs.FirstOrDefault(f => f.Name.Contains(modelFileInfo.MatchPattern));
                }
                
                // A missing file is logged and left out of m_filesDictionary. Only a file flagged
                // mandatory also marks the whole directory invalid.
                if (foundFile != null)
                {
                    m_filesDictionary.Add(modelFile, foundFile.FullName);
                }
                else
                {
                    AudioServiceLogger.Instance.LogWarningMessage("Failed to map model file: " + modelFile.ToString() + " not found", ServiceLogComponentsMask.AudioService);
                    if (modelFileInfo.IsMandatory)
                    {
                        m_isDirValid = false;
                    }
                }
            }
        }

        public override string GetFilePath(ModelFile _file)
        {
            // An invalid directory yields an empty string, and the dictionary is not read.
            if (!IsDirectoryValid())
            {
                return string.Empty;
            }

            return m_filesDictionary[_file];
        }

        public enum ModelFile
        {
            Acoustic,
            Constraints
        }
    }
}
