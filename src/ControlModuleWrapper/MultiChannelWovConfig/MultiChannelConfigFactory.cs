/*
 * Builds an IMultiChannelWovConfig for one assistant. It resolves model files through
 * ModelsDirectoryExplorer and turns each row of the key-phrase path table into a
 * WovDetectionConfig. When the table is null or has no rows, it builds a single config from the
 * Phrase model with no speaker entries instead. All detection configs share one key-phrase
 * threshold read from _thresholdFile. The resulting list and the other arguments go to the
 * MultiChannelWovConfig constructor, which pushes them to the native configuration.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.Misc.DirectoryExplorer;
using MiteRia.MultiPa;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    public static class MultiChannelConfigFactory
    {
        /// <summary>
        /// Marker searched for in a row's first path to tell which column holds the speaker
        /// profile.
        /// </summary>
        private const string speakerModelFileNamePrefix = "speaker_";

        /// <summary>
        /// Creates the MCT config from the given arguments
        /// </summary>
        public static IMultiChannelWovConfig CreateMultiChannelWovConfig(PersonalAssistant _assistant, float _svThreshold, 
                                                                         ModelsDirectoryExplorer _modelsDirectory, string[,] _keyPhraseModelsPath, 
                                                                         string _ubmFilePath, byte _beamsCount, byte _channelsCount, 
                                                                         UInt16 _logLevel, UInt16 _logComponentMask, ModelFile _thresholdFile)
        {
            List<IWovDetectionConfig> WovDetectionConfigList = new List<IWovDetectionConfig>();
            string acousticModelPath;
            // This is read before the try block, so an exception from GetThreshold reaches the
            // caller instead of being logged. The converted value is used for every detection
            // config built below.
            float keyPhraseThreshold = (float) _modelsDirectory.GetThreshold(_thresholdFile);

            try
            {
                acousticModelPath = _modelsDirectory.GetFilePath(ModelFile.Acoustic);

                if (_keyPhraseModelsPath != null && _keyPhraseModelsPath.GetLength(0) > 0)
                {
                    for (int i = 0; i < _keyPhraseModelsPath.GetLength(0); i++)
                    {
                        // A row whose first column is null or empty ends the loop, so any later
                        // rows are ignored even if they are filled.
                        if (String.IsNullOrEmpty(_keyPhraseModelsPath[i, 0]))
                            break;

                        string kpEsti, svProfilePath;

                        // Column order within a row is free. If the first path contains
                        // "speaker_", it is the profile; otherwise the roles swap. For
                        // {"speaker_a.bin", "kp.bin"} index is 0, so svProfilePath is
                        // "speaker_a.bin" and kpEsti is "kp.bin"; the swapped row gives the same
                        // result.
                        int index = (_keyPhraseModelsPath[i, 0].Contains(speakerModelFileNamePrefix)) ? 0 : 1;
                        svProfilePath = _keyPhraseModelsPath[i, index];
                        index = (index == 0) ? 1 : 0;
                        kpEsti = _keyPhraseModelsPath[i, index];

                        List<IWovSpeakerModelConfig> speakerModelConfig = new List<IWovSpeakerModelConfig>();
                        
                        // Passing int.MaxValue as the threshold leaves the speaker list empty, so
                        // the row gets key-phrase detection only.
                        if(_svThreshold != int.MaxValue)
                        {
                            speakerModelConfig.Add(new WovSpeakerModelConfig(0, _svThreshold, svProfilePath));
                        }
                        // Speaker model id and both compensation values are 0 for every config
                        // built here.
                        WovDetectionConfigList.Add(new WovDetectionConfig(_assistant, kpEsti, keyPhraseThreshold, speakerModelConfig, 0, 0));
                    }
                }
                else
                {
                    string dnnModel = _modelsDirectory.GetFilePath(ModelFile.Phrase);

                    WovDetectionConfigList.Add(new WovDetectionConfig(_assistant, dnnModel, keyPhraseThreshold, new List<IWovSpeakerModelConfig>(), 0, 0));
                }

            }
            catch (Exception ex)
            {
                // This catch covers the path lookups and the file reads done inside the
                // WovDetectionConfig constructors. Callers get null and must check for it.
                AudioServiceLogger.Instance.LogMessage(String.Format("Failed to find files required to perform configuration.\n{0}", ex), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return null;
            }

            // This is constructed outside the try, so a failure while reading the acoustic model
            // or UBM file propagates to the caller. VAD state is always false here.
            return new MultiChannelWovConfig(acousticModelPath, _ubmFilePath, _beamsCount, _channelsCount,
                                             _logLevel, _logComponentMask, WovDetectionConfigList, false);
        }
    }
}
