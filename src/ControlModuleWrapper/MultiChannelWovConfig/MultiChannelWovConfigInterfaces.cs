/*
 * Contracts for a multi-channel WoV configuration tree and its serializer. A configuration holds a
 * list of detection configs, one per personal assistant, and each of those holds a list of speaker
 * model configs. Every level exposes its own safe handle. On the configuration, values are read
 * through getters and changed through Set methods, except Type, which has its own setter. The
 * serializer converts between this tree and a byte array and reports a status code.
 */
using System;
using System.Collections.Generic;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    public interface IMultiChannelWovConfig
    {
        MultiChannelWovConfigSafeHandle Handle { get; }
        List<IWovDetectionConfig> WovDetectionConfigList { get; }
        string AcousticModelPath { get; }
        string UniversalBackgroundModelPath { get; }
        /// <summary>
        /// Channel and beam counts are bytes, so each is limited to 0-255.
        /// </summary>
        byte ChannelsCount { get; }
        byte BeamsCount { get; }
        ushort LogLevel { get; }
        ushort LogComponentMask { get; }
        bool VadState { get; }
        MultiChannelWovConfigurationType Type { get; set; }

        void SetDetectionConfig(IWovDetectionConfig _config);
        void SetAcousticModel(string _acousticModelPath);
        void SetUbm(string _ubmPath);
        void SetChannelsCount(byte _channelsCount);
        void SetBeamsCount(byte _beamsCount);
        void SetLogLevel(ushort _logLevel);
        void SetLogComponentMask(ushort _logComponentMask);
        void SetVadState(bool _vadState);
    }

    public interface IMultiChannelWovConfigSerializer : IDisposable
    {
        /// <summary>
        /// Deserialize hands back a new configuration through an out parameter. Serialize takes the
        /// byte array by ref, so it may replace the caller's array.
        /// </summary>
        MultiChannelWovStatusCode Deserialize(out IMultiChannelWovConfig _wovConfig, byte[] _data);
        MultiChannelWovStatusCode Serialize(IMultiChannelWovConfig _wovConfig, ref byte[] _data);
    }

    public interface IWovDetectionConfig
    {
        MiteRia.MultiPa.PersonalAssistant PersonalAssistant { get; }
        WovDetectionConfigSafeHandle Handle { get; }
        string KeyPhraseModelPath { get; }
        float KeyPhraseThreshold { get; }
        List<IWovSpeakerModelConfig> SpeakerModelConfigList { get; }
        int CompensationStartPoint { get; }
        int CompensationEndPoint { get; }
    }

    public interface IWovSpeakerModelConfig
    {
        WovSpeakerModelConfigSafeHandle Handle { get; }
        string SpeakerModelPath { get; }
        byte SpeakerId { get; }
        float SpeakerThreshold { get; }
    }

    public enum MultiChannelWovConfigurationType
    {
        NonEcho = 0,
        Echo = 1,
        Reference = 2
    }
}
