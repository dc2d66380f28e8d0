/*
 * Contract for building an utterance collector's native configuration behind a safe handle. It
 * sets the timeout and compensation frame counts, the channel count, logging, the acoustic and key
 * phrase models, the detection threshold and VAD.
 */
using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public interface IUtteranceCollectorConfig
    {
        UtteranceCollectorConfigSafeHandle Handle { get; }

        void SetTimeoutInFrames(ushort _timeoutFrames);

        void SetChannelsCount(byte _channelsCount);

        void SetLogLevel(ushort _logLevel);

        void SetLogComponentMask(ushort _componentMask);

        void SetAcousticModel(ManagedMemoryRegion _acousticModel);

        void SetKeyPhraseModel(ManagedMemoryRegion _keyPhraseModel);

        void SetKeyPhraseThreshold(float _keyPhraseThreshold);

        void SetStartpointCompensationFrames(Int32 _frameId);

        void SetEndpointCompensationFrames(Int32 _frameId);

        void SetEnableVad(bool _vadState);
    }
}
