/*
 * Loads a preprocessing configuration blob through the base class, reads its header for the format
 * version, and finds the byte offsets of two float gains, AEC and ASR, inside the blob. The
 * offsets come from a .map file beside the configuration file when that file parses. Otherwise
 * they come from fixed defaults chosen by format version. The one-argument constructor then reads
 * both gains out of the blob at those offsets. The two-argument constructor instead writes a
 * reference configuration's gains into the blob at those offsets, so the blob carries the
 * reference's gain values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MiteRia.DataTypes.Preprocessing;
using MiteRia.Logger;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public class IntelPreprocessingConfguration : PreprocessingConfiguration
    {
        /// <summary>
        /// Built from the blob in both constructors before the offsets are resolved, because the
        /// default offsets depend on its format version.
        /// </summary>
        private IntelSSTPreprocBlobHeader m_header;
        private string m_configPath;
        /// <summary>
        /// Byte offsets of the AEC and ASR gains in the blob. -1 means unresolved, and it stays -1
        /// when neither the map nor a known format version supplies a value.
        /// </summary>
        private int m_aecGainOffset;
        private int m_asrGainOffset;
        /// <summary>
        /// Cached gain values. GetAecGain and GetAsrGain return these rather than reading the blob
        /// again.
        /// </summary>
        private float m_aecGain;
        private float m_asrGain;

        public IntelPreprocessingConfguration(string _configPath) : base(_configPath)
        {
            m_configPath = _configPath;
            m_aecGainOffset = -1;
            m_asrGainOffset = -1;
            m_header = new IntelSSTPreprocBlobHeader(m_configBlob);
            UpdateOffsets(m_configPath);
            m_aecGain = BitConverter.ToSingle(m_configBlob, m_aecGainOffset);
            m_asrGain = BitConverter.ToSingle(m_configBlob, m_asrGainOffset);
        }

        /// <summary>
        /// Does not read the gains from this blob. Both cached gains and both blob slots are taken
        /// from _referenceConfiguration.
        /// </summary>
        public IntelPreprocessingConfguration(string _configPath, IPreprocessingConfiguration _referenceConfiguration) : base(_configPath)
        {
            m_configPath = _configPath;
            m_aecGainOffset = -1;
            m_asrGainOffset = -1;
            m_header = new IntelSSTPreprocBlobHeader(m_configBlob);
            UpdateOffsets(m_configPath);
            UpdateGainValues(_referenceConfiguration);
        }

        public override float GetAecGain()
        {
            return m_aecGain;
        }

        public override float GetAsrGain()
        {
            return m_asrGain;
        }

        public override IntelSstPpConfigFormat GetFormatVersion()
        {
            return m_header.formatVersion;
        }

        private void UpdateGainValues(IPreprocessingConfiguration _referenceConfig)
        {
            float aecGain = _referenceConfig.GetAecGain();
            float asrGain = _referenceConfig.GetAsrGain();

            AudioServiceLogger.Instance.LogVerboseMessage
            (
                "Updating gain values. Current values (AEC,ASR):" + $" {m_aecGain},{m_asrGain}. New: {aecGain},{asrGain}.",
                ServiceLogComponentsMask.Preprocessing
            );

            byte[] gainAecBlob = BitConverter.GetBytes(aecGain);
            byte[] gainAsrBlob = BitConverter.GetBytes(asrGain);

            // BitConverter.GetBytes gives four bytes in the machine's byte order, and these
            // replace the old float at each offset. An offset of -1, or one that leaves fewer than
            // four bytes before the end, makes BlockCopy throw.
            Buffer.BlockCopy(gainAecBlob, 0, m_configBlob, m_aecGainOffset, sizeof(float));
            Buffer.BlockCopy(gainAsrBlob, 0, m_configBlob, m_asrGainOffset, sizeof(float));

            m_aecGain = aecGain;
            m_asrGain = asrGain;
        }

        private void UpdateOffsets(string _configPath)
        {
            string mapPath = String.Empty;
            string fileExtension = Path.GetExtension(_configPath);
            if (!String.IsNullOrEmpty(fileExtension))
            {
                // Replace swaps every occurrence of the extension text, so C:\cfg\pp.bin becomes
                // C:\cfg\pp.map. With no extension, mapPath stays empty, File.Exists returns
                // false, and the defaults are applied.
                mapPath = _configPath.Replace(fileExtension, ".map");
            }

            if (File.Exists(mapPath))
            {
                bool success = GetGainOffsetFromMap(mapPath);
                if (success)
                {
                    AudioServiceLogger.Instance.LogVerboseMessage($"Gain offets for file: {m_configPath}. AEC: {m_aecGainOffset}, ASR: {m_asrGainOffset}.", ServiceLogComponentsMask.Preprocessing);
                    return;
                }
                else
                {
                    AudioServiceLogger.Instance.LogWarningMessage("Could not read gain from map file. Default offsets will be aplied.", ServiceLogComponentsMask.Preprocessing);
                    // A partly parsed map is discarded. For known format versions, both offsets
                    // are overwritten with the defaults.
                    SetDefaultOffsets();
                    return;
                }
            }
            else
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Map file " + mapPath + " does not exists. Default offsets will be aplied.", ServiceLogComponentsMask.Preprocessing);
                SetDefaultOffsets();
                return;
            }
        }

        private bool GetGainOffsetFromMap(string _mapPath)
        {
            try
            {
                List<string> gainRelatedLines = new List<string>(File.ReadAllLines(_mapPath).Where(line => line.Contains("gain_db offset: ")));

                // The first kept line mentioning AEC and the first mentioning ASR give the
                // offsets. If either is missing, Find returns null, ParseGainValue throws on it,
                // and the catch turns that into false.
                m_aecGainOffset = ParseGainValue(gainRelatedLines.Find(x => x.Contains("AEC")));
                m_asrGainOffset = ParseGainValue(gainRelatedLines.Find(x => x.Contains("ASR")));
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogWarningMessage($"An error occured while parsing gain value from map file. Inner message:\n {e}", ServiceLogComponentsMask.AudioService);
                return false;
            }

            // A token that is not an integer yields -1 without throwing, and this check turns that
            // into failure.
            return (m_aecGainOffset != -1) && (m_asrGainOffset != -1);
        }

        private void SetDefaultOffsets()
        {
            // Unknown versions leave both offsets at -1. The one-argument constructor's
            // BitConverter.ToSingle call then throws for the negative index.
            switch (m_header.formatVersion)
            {
                case IntelSstPpConfigFormat.Gen20:
                {
                    m_aecGainOffset = 170;
                    m_asrGainOffset = 1050;
                    break;
                }
                case IntelSstPpConfigFormat.Gen30:
                {
                    m_aecGainOffset = 123;
                    m_asrGainOffset = 1234;
                    break;
                }
                default:
                    AudioServiceLogger.Instance.LogErrorMessage($"Could not apply gain offsets. Wrong file format version: {m_header.formatVersion}.", ServiceLogComponentsMask.Preprocessing);
                    break;
            }
        }

        private int ParseGainValue(string _line)
        {
            // Takes the third space-separated token, so "gain_db offset: 170 AEC" gives 170. Any
            // text before "gain_db" shifts the number out of place and the parse fails. Fewer than
            // three tokens makes the list index throw, which the caller catches.
            int numberIdx = 2;

            int result;
            if (!int.TryParse(_line.Split(' ').ToList()[numberIdx], out result))
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Could not read gain offsets from map file.", ServiceLogComponentsMask.Preprocessing);
                result = -1;
            }

            return result;
        }
    }
}
