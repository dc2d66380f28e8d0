/*
 * Wraps one native key-phrase detection configuration, which holds a key-phrase model, its
 * threshold, start and end compensation and a set of speaker model configs. The full constructor
 * creates the native instance, reads the model file and pushes each value through
 * WovDetectionConfigMethods. It also keeps the same values in read-only properties. The handle
 * constructor only adopts an existing native instance. MultiChannelWovConfig attaches instances by
 * their Handle, and the private getters read values back from the native side.
 */
using System;
using System.Collections.Generic;
using System.Text;

using MiteRia.Misc;
using MiteRia.DataTypes;
using MiteRia.MultiPa;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    public class WovDetectionConfig : IWovDetectionConfig
    {
        /// <summary>
        /// Assistant ID
        /// </summary>
        public PersonalAssistant PersonalAssistant { get; }

        /// <summary>
        /// Wov detection config class handle 
        /// </summary>
        public WovDetectionConfigSafeHandle Handle { get; private set; }

        /// <summary>
        /// Holds the region passed to the native instance so it stays referenced by this object
        /// after SetKeyPhraseModel returns.
        /// </summary>
        private ManagedMemoryRegion keyPhraseModelData;

        /// <summary>
        /// Path to the keyphrase model which is in this config
        /// </summary>
        public string KeyPhraseModelPath { get; private set; }

        /// <summary>
        /// The keyphrase threshold
        /// </summary>
        public float KeyPhraseThreshold { get; private set; }

        /// <summary>
        /// Speaker model configurations list
        /// </summary>
        public List<IWovSpeakerModelConfig> SpeakerModelConfigList { get; private set; }

        /// <summary>
        /// Startpoint compensation
        /// </summary>
        public int CompensationStartPoint { get; private set; }

        /// <summary>
        /// Endpoint compensation
        /// </summary>
        public int CompensationEndPoint { get; private set; }


        /// <summary>
        /// Constructor for complete config
        /// </summary>
        /// <param name="_assistant">Assistant ID</param>
        /// <param name="_keyPhraseModelPath">KPD acoustic model path</param>
        /// <param name="_keyPhraseThreshold">KPD threshold</param>
        /// <param name="_speakerModelList">Speakers configurations</param>
        /// <param name="_compensationStartpoint">Compensiation start point</param>
        /// <param name="_compensationEndpoint">Compensation end point</param>
        public WovDetectionConfig(PersonalAssistant _assistant, string _keyPhraseModelPath,
                                  float _keyPhraseThreshold,
                                  List<IWovSpeakerModelConfig> _speakerModelList,
                                  int _compensationStartpoint = 0,
                                  int _compensationEndpoint = 0)
        {
            // Created first because every setter below passes Handle.
            Handle = ControlModuleException.CatchDllException(() =>
            {
                return WovDetectionConfigMethods.CreateInstance();
            });

            PersonalAssistant = _assistant;

            // The model file is read during construction, not on first use.
            var keyPhraseModel = DataReader.ReadDataFromFile(_keyPhraseModelPath, true);

            KeyPhraseModelPath = _keyPhraseModelPath;
            SetKeyPhraseModel(keyPhraseModel);

            KeyPhraseThreshold = _keyPhraseThreshold;
            SetKeyPhraseThreshold(_keyPhraseThreshold);

            CompensationStartPoint = _compensationStartpoint;
            CompensationEndPoint = _compensationEndpoint;
            SetCompensation(_compensationStartpoint, _compensationEndpoint);

            // The caller's list is kept by reference, not copied. Later changes to it show up in
            // ToString but are not sent to the native instance.
            SpeakerModelConfigList = _speakerModelList;

            foreach (IWovSpeakerModelConfig speakerModelConfig in SpeakerModelConfigList)
            {
                // Each speaker config is attached to the native instance in list order.
                SetSpeakerModel(speakerModelConfig);
            }
        }

        public WovDetectionConfig(WovDetectionConfigSafeHandle _handle)
        {
            // Adopts a native instance without reading it back. Threshold and compensation stay 0,
            // PersonalAssistant keeps its default, and the model path is empty.
            Handle = _handle;
            SpeakerModelConfigList = new List<IWovSpeakerModelConfig>();
            KeyPhraseModelPath = String.Empty;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Threshold and model path share one line, and start and end compensation share the
            // next.
            sb.Append(String.Format("WOV UMDF KPD Keyphrase threshold: {0}, ", KeyPhraseThreshold));
            sb.AppendLine("Keyphrase model path: " + KeyPhraseModelPath);

            // Compensation values print as zero for a config that wraps a native instance.
            sb.Append(String.Format("WOV UMDF KPD Compensation startpoint: {0}, ", CompensationStartPoint));
            sb.AppendLine(String.Format("Compensation endpoint: {0}", CompensationEndPoint));

            foreach(IWovSpeakerModelConfig config in SpeakerModelConfigList)
            {
                // Every speaker entry gets its own header and footer, so two entries print two
                // framed blocks.
                sb.AppendLine("-------Speaker model list-------");
                sb.AppendLine(config.ToString());
                sb.AppendLine("--------------------------------");
            }

            return sb.ToString();
        }

        private void SetKeyPhraseModel(byte[] _keyPhraseModel)
        {
            // Replaces any previous region, and the field keeps the new one referenced.
            keyPhraseModelData = new ManagedMemoryRegion(_keyPhraseModel);

            ControlModuleException.CatchDllException(() =>
            {
                WovDetectionConfigMethods.SetKeyPhraseModel(Handle, keyPhraseModelData.Memory);
            });
        }

        /// <summary>
        /// Attaches the config to the native instance only. SpeakerModelConfigList is not changed,
        /// so configs added this way do not appear in ToString.
        /// </summary>
        public void SetSpeakerModel(IWovSpeakerModelConfig _speakerModelConfig)
        {
           ControlModuleException.CatchDllException(() =>
            {
                WovDetectionConfigMethods.SetSpeakerModelConfig(Handle, _speakerModelConfig.Handle);
            });
        }

        private void SetKeyPhraseThreshold(float _threshold)
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovDetectionConfigMethods.SetKeyPhraseThreshold(Handle, _threshold);
            });
        }

        private void SetCompensation(int _start, int _end)
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovDetectionConfigMethods.SetCompensation(Handle, _start, _end);
            });
        }

        private byte[] GetKeyPhraseModel()
        {
            // Initialized because the out argument is assigned inside the lambda, which does not
            // count as definite assignment for the read after it.
            MemoryRegion phraseModel = new MemoryRegion();
            ControlModuleException.CatchDllException(() =>
            {
                WovDetectionConfigMethods.GetKeyPhraseModel(Handle, out phraseModel);
            });

            return new ManagedMemoryRegion(phraseModel).GetDataArray();
        }

        private float GetKeyPhraseThreshold()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovDetectionConfigMethods.GetKeyPhraseThreshold(Handle);
            });
        }

        private int GetStartpointCompensationFrames()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovDetectionConfigMethods.GetStartpointCompensationFrames(Handle);
            });
        }

        private int GetEndpointCompensationFrames()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovDetectionConfigMethods.GetEndpointCompensationFrames(Handle);
            });
        }

        /// <summary>
        /// Wraps whatever handle the native call places in speakerModel. The id is a uint, unlike
        /// the byte index used for detection configs.
        /// </summary>
        public IWovSpeakerModelConfig GetSpeakerModel(uint _speakerModelConfigId)
        {
            WovSpeakerModelConfigSafeHandle speakerModel = null;
            ControlModuleException.CatchDllException(() =>
            {
                WovDetectionConfigMethods.GetSpeakerModelConfig(Handle, _speakerModelConfigId, out speakerModel);
            });
            return new WovSpeakerModelConfig(speakerModel);
        }
    }
}
