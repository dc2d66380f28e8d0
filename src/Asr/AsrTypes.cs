using System;

namespace MiteRia.Asr
{
    /// <summary>
    /// Shared ASR definitions. The nested enums take implicit values starting at 0, so reordering
    /// their members changes the numbers that are passed.
    /// </summary>
    public class AsrTypes
    {
        /// <summary>
        /// Every ASR use case callback invocation returns an ASR callback of this type
        /// </summary>
        /// <param name="_utterance">The recognized utterance in UTF-8 string (shall NOT be freed by the user)</param>
        /// <param name="_speakerId">The identified speaker Id</param>
        /// <param name="_firstFrameId">The index of the speech's first captured audio frame</param>
        /// <param name="_lastFrameId">The index of the speech's last captured audio frame</param>
        public delegate void AsrApiResultCallback(IntPtr _utterance, uint _speakerId, ulong _firstFrameId, ulong _lastFrameId);

        public enum AsrCallbackType
        {
            ASR_RESULT_CALLBACK = 0,  // Speech has been recognized as text
            ASR_EVENT_CALLBACK = 1,   // Service is not available
        }

        /// <summary>
        /// The members are numbered ASR_INT_16=0 through ASR_DOUBLE=3, and this order sets the
        /// sample format code.
        /// </summary>
        public enum AsrDataType
        {
            ASR_INT_16,               // 16-bit signed PCM
            ASR_INT_32,               // 32-bit signed PCM
            ASR_FLOAT,                 // 32-bit float
            ASR_DOUBLE                 // 64-bit float
        }

        public enum AsrParameters
        {
            /// <summary>
            /// Only 16000 and 48000 are listed as accepted rates.
            /// </summary>
            ASR_INPUT_SAMPLING_RATE,   // Value: 16000 or 48000
            ASR_INPUT_DATA_TYPE        // Value: of type AsrDataType
        }
    }
}
