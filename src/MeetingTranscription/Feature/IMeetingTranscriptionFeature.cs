namespace MiteRia.MeetingTranscription.Feature
{
    using MiteRia.Asr;
    using MiteRia.Diarization;
    using MiteRia.Feature;
    using MiteRia.MeetingTranscription.Registry;
    using MiteRia.MeetingTranscription.RPC;
    using MiteRia.Sid;
    using System;

    /// <summary>
    /// Meeting Transcription the of interface Feature that build different modules into a meeting transcription feature
    /// </summary>
    /// <seealso cref="MiteRia.Feature.IFeature" />
    /// <seealso cref="System.IDisposable" />
    public interface IMeetingTranscriptionFeature : IFeature, IDisposable
    {
        /// <summary>
        /// Supplies the paths of the module libraries and of the SID configuration.
        /// </summary>
        IMtRegistryController MtRegistryController { get; set; }
        /// <summary>
        /// The proxy that the remote calls of this feature go through.
        /// </summary>
        IRpcMtProxy RpcProxy { get; set; }

        /// <summary>
        /// Gets or sets the modules factory.
        /// </summary>
        /// <value>
        /// The mt modules factory.
        /// </value>
        IMtModulesFactory ModulesFactory { get; set; }

        /// <summary>
        /// Gets or sets the diarization wrapper.
        /// </summary>
        /// <value>
        /// The diarization wrapper.
        /// </value>
        IDiarizationMethodsWrapper DiarizationWrapper { get; set; }

        /// <summary>
        /// Gets or sets the asr wrapper.
        /// </summary>
        /// <value>
        /// The asr wrapper.
        /// </value>
        IAsrMethodsWrapper AsrWrapper { get; set; }

        /// <summary>
        /// Gets or sets the sid wrapper.
        /// </summary>
        /// <value>
        /// The sid wrapper.
        /// </value>
        ISidMethodsWrapper SidWrapper { get; set; }

        /// <summary>
        /// Collects the ASR and SID output into the transcription.
        /// </summary>
        IMtComposer Composer { get; set; }

        /// <summary>
        /// Receives audio through Feed and serves transcription requests.
        /// </summary>
        IMtController Controller { get; set; }

        /// <summary>
        /// Receives diarization results and passes them toward speech recognition.
        /// </summary>
        IDiarizationCallbackProcessor AsrCallbackProcessor { get; set; }

        /// <summary>
        /// Receives diarization results and passes them toward speaker recognition.
        /// </summary>
        IDiarizationCallbackProcessor SidCallbackProcessor { get; set; }

    }
}
