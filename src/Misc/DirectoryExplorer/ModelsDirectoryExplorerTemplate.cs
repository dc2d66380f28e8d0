/*
 * Base for explorers that find model files for one configuration stage inside a language-named
 * directory. The constructor resolves a directory, replacing a file path with its parent, and
 * records whether that directory exists. Subclasses fill m_descriptions with per-key match
 * patterns and implement MapFiles. MapFilesByPattern offers one way to do this: it stores matching
 * full paths in m_filesDictionary and clears validity when a mandatory file is missing. ReMap
 * reruns the mapping from a valid state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Misc.DirectoryExplorer
{
    public abstract class ModelsDirectoryExplorerTemplate<T> : IDirectoryExplorer
    {
        public ConfigurationStage Stage { get; }
        protected DirectoryInfo m_dirPath;
        protected bool m_isDirValid;
        /// <summary>
        /// Maps each key to a full file path. Both dictionaries are created only when the directory
        /// is valid at construction, so they stay null otherwise.
        /// </summary>
        protected Dictionary<T,string> m_filesDictionary;
        protected Dictionary<T, ModelFileInfo> m_descriptions;

        public ModelsDirectoryExplorerTemplate(string _dirPath, ConfigurationStage _stage)
        {
            Stage = _stage;
            try
            {
                // A non-directory path is taken as a model file and swapped for its containing
                // directory. A path that does not exist makes GetAttributes throw, which lands in
                // the catch below.
                if (((File.GetAttributes(_dirPath) & FileAttributes.Directory) !=
                     FileAttributes.Directory))
                {
                    var singleFile = new FileInfo(_dirPath);
                    if (singleFile.Exists)
                    {
                        _dirPath = singleFile.Directory.FullName;
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogMessage($"File: {_dirPath} does not exist.",
                            System.Diagnostics.EventLogEntryType.Error,
                            ServiceLogComponentsMask.AudioService);
                    }
                }
                
                m_dirPath = new DirectoryInfo(_dirPath);
                m_isDirValid = m_dirPath.Exists;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"{e}", System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                m_isDirValid = false;
                // Returning here leaves both dictionaries null.
                return;
            }

            if (!m_isDirValid)
            {
                AudioServiceLogger.Instance.LogMessage($"Directory under: {_dirPath} does not exist.",
                    System.Diagnostics.EventLogEntryType.Error,
                    ServiceLogComponentsMask.AudioService);
                return;
            }

            m_filesDictionary = new Dictionary<T, string>();
            m_descriptions = new Dictionary<T, ModelFileInfo> {};
        }

        public void ReMap()
        {
            // Needs the dictionaries created by the constructor. Validity is reset before mapping
            // so that only files missing now, not in an earlier pass, mark the directory invalid.
            m_filesDictionary.Clear();
            m_isDirValid = true;
            MapFiles();
        }

        protected FileInfo[] GetStageFiles()
        {
            var   stageSuffix   = StageInfo.Suffixes[Stage];
            // Files are matched on the language and the stage suffix joined by an underscore; e.g.
            // language "en-US" gives the pattern "*en-US_<suffix>*", and an empty language leaves
            // just "*_<suffix>*".
            var   languageStage = GetModelLanguage() + "_" + stageSuffix;

            var   files         = m_dirPath.GetFiles($"*{languageStage}*");
                
            // Low-power fallback: when no file carries the stage suffix, every file whose name
            // contains none of the known stage suffixes is used instead. Escaping keeps each
            // suffix literal inside the alternation.
            if (Stage == ConfigurationStage.LowPower && files.Length == 0)
            {
                string regexPattern = string.Join("|", StageInfo.Suffixes.Values.Select(v => Regex.Escape(v)));
                files = m_dirPath.GetFiles()
                                 .Where(f => !Regex.Match(f.Name, regexPattern).Success)
                                 .ToArray();
            }

            return files;
        }

        protected abstract void MapFiles();

        /// <summary>
        /// Maps each described file to the stage file whose name ends with its pattern; a missing
        /// mandatory file makes the directory invalid. _kind names the directory in the warning.
        /// </summary>
        protected void MapFilesByPattern(string _kind)
        {
            var stageFiles = GetStageFiles();
            foreach (var description in m_descriptions)
            {
                // The suffix test ignores case. When several stage files match, the first in the
                // order returned by GetFiles wins. Optional files that are missing are skipped
                // without a log.
                var foundFile = stageFiles.FirstOrDefault(file => file.Name.EndsWith(description.Value.MatchPattern, StringComparison.OrdinalIgnoreCase));
                if (foundFile != null)
                {
                    m_filesDictionary[description.Key] = foundFile.FullName;
                }
                else if (description.Value.IsMandatory)
                {
                    AudioServiceLogger.Instance.LogWarningMessage($"{_kind} model file {description.Key} not found in: {m_dirPath.FullName}.", ServiceLogComponentsMask.AudioService);
                    // This only ever clears validity; ReMap is what sets it back to true.
                    m_isDirValid = false;
                }
            }
        }

        public virtual bool IsDirectoryValid()
        {
            return m_isDirValid;
        }

        public virtual string GetModelLanguage()
        {
            // Takes the leftmost token made of two or three letters, a dash, and two or three
            // letters from the directory name, e.g. "en-US" from "en-US_models".
            var    match = Regex.Match(m_dirPath.Name, @"[a-zA-Z]{2,3}-[a-zA-Z]{2,3}");

            if (!match.Success)
            {
                return String.Empty;
            }

            return match.Value;
        }

        public abstract string GetFilePath(T _file);

        public virtual ModelFileInfo GetFileInfo(T _file)
        {
            // An unknown key does not throw; the caller gets a new ModelFileInfo built from
            // "keyNotFound" and true.
            if (!m_descriptions.ContainsKey(_file))
            {
                return new ModelFileInfo("keyNotFound", true);
            }
            return m_descriptions[_file];
        }
    }
}
