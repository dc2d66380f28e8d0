namespace MiteRia.Detector.Feature
{
    using System;
    using MiteRia.ControlModuleWrapper;
    using MiteRia.Core;
    using MiteRia.Core.EndpointManagement;
    using MiteRia.DataTypes.KsProperty.IntelModuleConfigurationAPI;
    using MiteRia.Dvd.Registry;
    using MiteRia.Detector.Parameter;
    using MiteRia.Detector.DetectorClient;
    using MiteRia.DetectionVerification;
    using MiteRia.Controllers.StreamAndNotifications.StreamingClient;
    using MiteRia.Detector.Streaming;
    using MiteRia.Feature;
    using MiteRia.Detector.RPC;
    using MiteRia.Detector.SST.KsProperty;

    /// <summary>
    /// Detector Feature
    /// </summary>
    /// <seealso cref="MiteRia.Feature.IFeature" />
    /// <seealso cref="System.IDisposable" />
    public interface IDetectorFeature : IFeature, IDisposable
    {
        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        /// <value>
        /// The control.
        /// </value>
        IDvdRegistryController DvdRegistryControl { get; set; }

        /// <summary>
        /// Gets or sets the detectors client factory.
        /// </summary>
        /// <value>
        /// The detectors client factory.
        /// </value>
        IVerificationDispatcher VerifDispatcher { get; set; }

        /// <summary>
        /// Gets or sets the detectors client factory.
        /// </summary>
        /// <value>
        /// The detectors client factory.
        /// </value>
        IDvdClientWrapper DvdClient { get; set; }

        /// <summary>
        /// Gets or sets the capture streaming client.
        /// </summary>
        /// <value>
        /// The capture streaming client.
        /// </value>
        ICaptureStreamingClient CaptureStreamingClient { get; set; }

        /// <summary>
        /// Gets or sets the audio stream client.
        /// </summary>
        /// <value>
        /// The audio stream client.
        /// </value>
        IStreamingClient AudioStreamClient { get; set; }

        /// <summary>
        /// Gets or sets the core parameters handler.
        /// </summary>
        /// <value>
        /// The core parameters handler.
        /// </value>
        ICoreParametersHandler CoreParamsHandler { get; set; }

        /// <summary>
        /// Gets or sets the detector parameter handler.
        /// </summary>
        /// <value>
        /// The detector parameter handler.
        /// </value>
        IDetectorParameterHandler DetectorParamHandler { get; set; }
        /// <summary>
        /// Keeps the detector clients per application identifier and answers whether any client has
        /// a given detector armed.
        /// </summary>
        IDetectorsClientsManager ClientsManager { get; set; }

        /// <summary>
        /// Gets or sets the ks property wrapper.
        /// </summary>
        /// <value>
        /// The ks property wrapper.
        /// </value>
        IKsPropertyWrapper KsPropertyWrapper { get; set; }

        /// <summary>
        /// Gets or sets the intel audio processing ks property.
        /// </summary>
        /// <value>
        /// The intel audio processing ks property.
        /// </value>
        IIntelAudioProcessingKsProperty IapKsProperty { get; set; }

        /// <summary>
        /// Gets or sets the control.
        /// </summary>
        /// <value>
        /// The control.
        /// </value>
        IDetectorController Controller { get; set; }

        /// <summary>
        /// Gets or sets the rpc detector proxy.
        /// </summary>
        /// <value>
        /// The rpc detector proxy.
        /// </value>
        IRpcDetectorProxy RpcProxy { get; set; }

        /// <summary>
        /// Reads which detector modules an endpoint supports. It fills a map from a key GUID to a
        /// list of module GUIDs and returns false on failure.
        /// </summary>
        IDetectorCapabilityReader CapsReader { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        bool IsInitialized { get; }

        /// <summary>
        /// Occurs when [initialized].
        /// </summary>
        event EventHandler Initialized;
    }
}
