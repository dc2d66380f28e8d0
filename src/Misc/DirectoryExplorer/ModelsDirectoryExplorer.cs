using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Misc.DirectoryExplorer
{
    /// <summary>
    /// Finds one assistant's model files of one language and stage in its models directory
    /// (&lt;models&gt;/&lt;assistant&gt;/&lt;language&gt;, file names containing "&lt;language&gt;_&lt;stage suffix&gt;").
    /// </summary>
    public class ModelsDirectoryExplorer : ModelsDirectoryExplorerTemplate<ModelFile>
    {
        public ModelsDirectoryExplorer(string _dirPath, ConfigurationStage _stage)
            : base(_dirPath, _stage)
        {
            if (!m_isDirValid)
            {
                return;
            }

            // The low power stages run the DSP package, the high power stage the acoustic and
            // phrase models on the host; a key phrase threshold is needed in every stage.
            bool dspStage = _stage == ConfigurationStage.LowPower || _stage == ConfigurationStage.UltraLowPower;
            m_descriptions.Add(ModelFile.Phrase, new ModelFileInfo(".kp", !dspStage));
            m_descriptions.Add(ModelFile.Acoustic, new ModelFileInfo(".amp", !dspStage));
            m_descriptions.Add(ModelFile.NormBlob, new ModelFileInfo(".norm", false));
            m_descriptions.Add(ModelFile.DspPackage, new ModelFileInfo(".dsp", dspStage));
            m_descriptions.Add(ModelFile.PdtThreshold, new ModelFileInfo(".pdt.thr", true));
            m_descriptions.Add(ModelFile.UdtThreshold, new ModelFileInfo(".udt.thr", false));
            m_descriptions.Add(ModelFile.EchoFfThreshold, new ModelFileInfo(".echo.thr", false));
            m_descriptions.Add(ModelFile.SvThreshold, new ModelFileInfo(".sv.thr", false));
            m_descriptions.Add(ModelFile.Hsc, new ModelFileInfo(".hsc", false));
            MapFiles();
        }

        /// <summary>
        /// A threshold file holds one decimal number.
        /// </summary>
        public static float ReadThresholdFromFile(string _thresholdFilePath)
        {
            return float.Parse(File.ReadAllText(_thresholdFilePath).Trim(), CultureInfo.InvariantCulture);
        }

        public double GetThreshold(ModelFile _thresholdFile)
        {
            return ReadThresholdFromFile(GetFilePath(_thresholdFile));
        }

        public override string GetFilePath(ModelFile _file)
        {
            string path;
            if (m_filesDictionary == null || !m_filesDictionary.TryGetValue(_file, out path))
            {
                throw new FileNotFoundException($"{Stage} model file {_file} not found in: {m_dirPath?.FullName}.");
            }

            return path;
        }

        protected override void MapFiles()
        {
            MapFilesByPattern($"{Stage}");
        }
    }
}
