/*
 * Maps an assistant, language and stage to explorers over directories under one models root, which
 * is the only state and is set once in the constructor. Both explorer getters return null when the
 * language is empty or its directory does not exist, so callers must check for null. Supported
 * languages come from directory names converted to language ids. Shared files are looked up in the
 * root itself.
 */
namespace MiteRia.MultiPa
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using MiteRia.DataTypes;
    using MiteRia.Logger;
    using MiteRia.Misc;
    using MiteRia.Misc.DirectoryExplorer;

    /// <summary>
    /// Finds the WoV models in the models directory: &lt;models&gt;/&lt;assistant acronym&gt;/&lt;language&gt;
    /// holds an assistant's own models, &lt;models&gt;/MultiPa/&lt;language&gt; the models merged for
    /// several assistants, and the models root the files all assistants share.
    /// </summary>
    public class WovModelsController : IWovModelsController
    {
        private const string MultiPaDirectoryName = "MultiPa";

        private readonly string m_modelsPath;

        public WovModelsController(string _modelsPath)
        {
            // A null root becomes empty, and Path.Combine then yields paths relative to the
            // current directory.
            m_modelsPath = _modelsPath ?? string.Empty;
            AudioServiceLogger.Instance.LogInfoMessage($"WoV models directory: {m_modelsPath}.", ServiceLogComponentsMask.AudioService);
        }

        public ISinglePaModelsExplorer GetSinglePaDirectoryExplorer(PersonalAssistant _assistant, string _language)
        {
            string path = Path.Combine(m_modelsPath, _assistant.Acronym ?? string.Empty, _language ?? string.Empty);
            // The empty check matters: with an empty language, Path.Combine returns the assistant
            // directory itself, which would pass Directory.Exists.
            return !string.IsNullOrEmpty(_language) && Directory.Exists(path) ? new SinglePaModelsExplorer(path) : null;
        }

        public IMultiPaModelsExplorer GetMultiPaDirectoryExplorer(string _language, ConfigurationStage _stage)
        {
            string path = Path.Combine(m_modelsPath, MultiPaDirectoryName, _language ?? string.Empty);
            return !string.IsNullOrEmpty(_language) && Directory.Exists(path) ? new MultiPaModelsExplorer(path, _stage) : null;
        }

        /// <summary>
        /// The languages are the language directories of the assistant; for multi-assistant
        /// models, those with a directory of the assistant in them.
        /// </summary>
        public void GetSupportedLanguages(string _appAcronym, DirectoryType _directoryType, out IEnumerable<uint> _supportedLanguages)
        {
            string acronym = _appAcronym ?? string.Empty;
            string path = _directoryType == DirectoryType.SinglePa
                ? Path.Combine(m_modelsPath, acronym)
                : Path.Combine(m_modelsPath, MultiPaDirectoryName);

            // An empty acronym yields no languages; otherwise the SinglePa path would be the
            // models root and every assistant directory would be listed as a language.
            var languageDirectories = Directory.Exists(path) && acronym.Length > 0 ? Directory.GetDirectories(path) : new string[0];
            if (_directoryType == DirectoryType.MultiPa)
            {
                // A MultiPa language counts only when it holds a subdirectory named after the
                // acronym.
                languageDirectories = languageDirectories.Where(dir => Directory.Exists(Path.Combine(dir, acronym))).ToArray();
            }

            // Names that convert to 0 are dropped, and the ids are sorted ascending; ToList fixes
            // the result when the call returns.
            _supportedLanguages = languageDirectories
                .Select(dir => ConversionHelper.GetLanguageId(Path.GetFileName(dir)))
                .Where(languageId => languageId > 0)
                .OrderBy(languageId => languageId)
                .ToList();
        }

        public string GetUniversalFile(UniversalFilesExplorer.UniversalFile _file)
        {
            // Returns the alphabetically first *.ubm or *.cohort file in the root, or an empty
            // string when there is none.
            return new UniversalFilesExplorer(m_modelsPath).GetFilePath(_file);
        }
    }
}
