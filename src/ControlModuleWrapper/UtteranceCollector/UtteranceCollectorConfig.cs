/*
 * Wraps a native utterance collector config. The constructor creates the config and keeps its safe
 * handle, and each setter forwards one value to the native side through that handle via
 * ControlModuleException.CatchDllException. UtteranceCollector passes this Handle to the native
 * create call. The setters return nothing, so the caller gets no status code back from them.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorConfig : IUtteranceCollectorConfig
    {
        public UtteranceCollectorConfigSafeHandle Handle { get; }

        // Ctor - Passes ownership of UtteranceCollectorConfigSafeHandle
        public UtteranceCollectorConfig()
        {
            // CreateInstance is passed as a method group, so CatchDllException invokes it and
            // returns the new safe handle.
            Handle = ControlModuleException.CatchDllException(UtteranceCollectorConfigMethods.CreateInstance);
        }
        
        // Methods
        public void SetTimeoutInFrames(ushort _timeoutFrames)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetTimeoutInFrames(Handle, _timeoutFrames));
        }

        /// <summary>
        /// A byte caps the expressible channel count at 255.
        /// </summary>
        public void SetChannelsCount(byte _channelsCount)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetChannelsCount(Handle, _channelsCount));
        }

        public void SetLogLevel(ushort _logLevel)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetLogLevel(Handle, _logLevel));
        }

        /// <summary>
        /// The mask is a 16-bit value, so it can hold up to 16 component bits.
        /// </summary>
        public void SetLogComponentMask(ushort _componentMask)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetLogComponentMask(Handle, _componentMask));
        }

        /// <summary>
        /// The whole ManagedMemoryRegion is handed to the native import, which is declared to take
        /// that type.
        /// </summary>
        public void SetAcousticModel(ManagedMemoryRegion _acousticModel)
        {
            ControlModuleException.CatchDllException(() => 
                UtteranceCollectorConfigMethods.SetAcousticModel(Handle, _acousticModel));
        }

        public void SetKeyPhraseModel(ManagedMemoryRegion _keyPhraseModel)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetKeyPhraseModel(Handle, _keyPhraseModel));
        }

        /// <summary>
        /// The threshold is forwarded unchanged; no range is enforced on the managed side.
        /// </summary>
        public void SetKeyPhraseThreshold(float _keyPhraseThreshold)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetKeyPhraseThreshold(Handle, _keyPhraseThreshold));
        }

        /// <summary>
        /// Compensation values are signed 32-bit frame counts, wider than the ushort timeout, and
        /// negative values pass through unchanged.
        /// </summary>
        public void SetStartpointCompensationFrames(int _frameId)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetStartpointCompensationFrames(Handle, _frameId));
        }

        public void SetEndpointCompensationFrames(int _frameId)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetEndpointCompensationFrames(Handle, _frameId));
        }

        /// <summary>
        /// The bool crosses with default P/Invoke marshalling, as a 4-byte value.
        /// </summary>
        public void SetEnableVad(bool _vadState)
        {
            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorConfigMethods.SetEnableVad(Handle, _vadState));
        }
    }
}
