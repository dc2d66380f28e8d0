using System;
using System.IO;
using System.Linq;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// One assistant's part of the multi-assistant models of a language: its phrase model and
    /// threshold for merging into a shared DSP package (&lt;multi-assistant language dir&gt;/&lt;assistant&gt;).
    /// </summary>
    public class MultiPaModelsDirectory : ModelsDirectoryExplorerTemplate<MultiPaModelsDirectory.ModelFile>
    {
        public MultiPaModelsDirectory(string _multiPaLanguageDirPath, string _assistantAcronym, ConfigurationStage _stage)
            : base(Path.Combine(_multiPaLanguageDirPath, _assistantAcronym), _stage)
        {
            if (!m_isDirValid)
            {
                return;
            }

            m_descriptions.Add(ModelFile.PhraseModel, new ModelFileInfo(".kp", true));
            m_descriptions.Add(ModelFile.Threshold, new ModelFileInfo(".thr", true));
            MapFiles();
        }

        public override string GetModelLanguage()
        {
            // The language names the parent directory; this one is named after the assistant.
            var match = System.Text.RegularExpressions.Regex.Match(m_dirPath.Parent.Name, @"[a-zA-Z]{2,3}-[a-zA-Z]{2,3}");
            return match.Success ? match.Value : string.Empty;
        }

        public override string GetFilePath(ModelFile _file)
        {
            return IsDirectoryValid() ? m_filesDictionary[_file] : string.Empty;
        }

        protected override void MapFiles()
        {
            MapFilesByPattern($"Multi assistant {Stage}");
        }

        public enum ModelFile
        {
            PhraseModel,
            Threshold
        }

    }
}
