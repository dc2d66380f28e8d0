/*
 * Keeps one models-directory explorer for each ConfigurationStage value. All of them are created
 * up front from the same path by the factory for the single-PA layout. Availability and file-path
 * queries pick the explorer for the requested stage.
 */
using System;
using System.Collections.Generic;
using MiteRia.DataTypes;
using MiteRia.Misc.DirectoryExplorer;
using MiteRia.Logger;
using System.Diagnostics;

namespace MiteRia.MultiPa
{
    /// <summary>
    /// Represents implementation of the Single PA Models directory explorer.
    /// </summary>
    public class SinglePaModelsExplorer : ISinglePaModelsExplorer
    {
        private Dictionary<ConfigurationStage, ModelsDirectoryExplorer> m_modelsExplorers;

        public SinglePaModelsExplorer(string _modelsDirPath)
        {
            m_modelsExplorers = new Dictionary<ConfigurationStage, ModelsDirectoryExplorer>();

            foreach (ConfigurationStage stage in Enum.GetValues(typeof(ConfigurationStage)))
            {
                var explorer = DirectoryExplorerFactory.Create(_modelsDirPath, DirectoryType.SinglePa, stage);
                // The as cast stores null if the factory returns an explorer of another type.
                m_modelsExplorers.Add(stage, explorer as ModelsDirectoryExplorer);
            }
        }

        public bool AreRequiredFilesAvailable(ConfigurationStage _stage)
        {
            // A stage whose directory is not valid is logged as an error and reported as
            // unavailable.
            if(!m_modelsExplorers[_stage].IsDirectoryValid())
            {
                AudioServiceLogger.Instance.LogMessage($"Models for stage: {_stage} not available.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return false;
            }

            return true;
        }

        public string GetFilePath(Misc.DirectoryExplorer.ModelFile _modelFile, ConfigurationStage _stage)
        {
            // Every enum stage was added in the constructor, so the lookup finds a key for any
            // defined stage value.
            return m_modelsExplorers[_stage].GetFilePath(_modelFile);
        }
    }
}
