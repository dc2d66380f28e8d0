using System;
using MiteRia.DataTypes;
using MiteRia.Misc;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// A speaker model of a key phrase detection configuration: the model file, the speaker's id
    /// and the verification threshold, held by a native instance.
    /// </summary>
    public class WovSpeakerModelConfig : IWovSpeakerModelConfig
    {
        private ManagedMemoryRegion m_speakerModelData;

        public WovSpeakerModelConfig(byte _speakerId, float _speakerThreshold, string _speakerModelPath)
        {
            Handle = ControlModuleException.CatchDllException(() => WovSpeakerModelConfigMethods.CreateInstance());

            // The file is read before any property is set, so a missing model throws first.
            m_speakerModelData = new ManagedMemoryRegion(DataReader.ReadDataFromFile(_speakerModelPath, true));
            SpeakerModelPath = _speakerModelPath;
            SpeakerId = _speakerId;
            SpeakerThreshold = _speakerThreshold;

            ControlModuleException.CatchDllException(() =>
            {
                WovSpeakerModelConfigMethods.SetSpeakerModel(Handle, m_speakerModelData.Memory);
                WovSpeakerModelConfigMethods.SetSpeakerId(Handle, _speakerId);
                WovSpeakerModelConfigMethods.SetSpeakerThreshold(Handle, _speakerThreshold);
            });
        }

        public WovSpeakerModelConfig(WovSpeakerModelConfigSafeHandle _handle)
        {
            Handle = _handle;
            SpeakerModelPath = String.Empty;
            SpeakerId = ControlModuleException.CatchDllException(() => WovSpeakerModelConfigMethods.GetSpeakerId(Handle));
            SpeakerThreshold = ControlModuleException.CatchDllException(() => WovSpeakerModelConfigMethods.GetSpeakerThreshold(Handle));
        }

        public WovSpeakerModelConfigSafeHandle Handle { get; }

        public string SpeakerModelPath { get; }

        public byte SpeakerId { get; }

        public float SpeakerThreshold { get; }

        public override string ToString()
        {
            return $"Speaker id: {SpeakerId}, threshold: {SpeakerThreshold}, model path: {SpeakerModelPath}";
        }
    }
}
