/*
 * Controls the Ks stream lifecycle and announces each stage through events: creation start,
 * created, creation end, stop requested and stopped. StreamStartupConfig and IsStreamCreated
 * expose the current state.
 */
using System;
using CalrinoAudioTypes;
using MiteRia.DataTypes;

namespace MiteRia.Core.Controllers.StreamControl
{
    public interface IStreamController
    {
        bool IsStreamCreated { get; }

        StreamConfiguration StreamStartupConfig { get; }

        event EventHandler<StreamConfiguration> OnStreamCreationStart;
        event EventHandler<StreamConfiguration> OnStreamCreated;
        event EventHandler<StreamConfiguration> OnStreamCreationEnd;
        event EventHandler OnStopStreamRequest;
        event EventHandler OnStreamStopped;

        /// <summary>
        /// Creation takes the Ks status and the speech mode and returns an audio error code.
        /// </summary>
        eAudioErrorCodes CreateKsStream(KsStatus _ksStatus, eIntcSpeechMode _mode);

        void RunKsStream();

        void StopKsStream();
    }
}
