/*
 * Builds and starts the detector parts when the feature template initializes the feature on an
 * endpoint, and tears them down when it uninitializes. InitializeFeature has the builder fill the
 * public properties, then initializes the controller and the RPC proxy, then raises Initialized.
 * Any failure is thrown as an exception. Uninitializing releases the parts in reverse dependency
 * order and nulls them, so a repeated or partial uninitialize skips what is already gone.
 */
using System;
using MiteRia.ControlModuleWrapper;
using MiteRia.Controllers.StreamAndNotifications.StreamingClient;
using MiteRia.Core.DataTypes;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes.KsProperty.IntelModuleConfigurationAPI;
using MiteRia.DetectionVerification;
using MiteRia.Detector.DetectorClient;
using MiteRia.Detector.Parameter;
using MiteRia.Detector.RPC;
using MiteRia.Detector.SST.KsProperty;
using MiteRia.Detector.Streaming;
using MiteRia.Dvd.Registry;
using MiteRia.EndpointTracking;
using MiteRia.Feature;
using MiteRia.Logger;

namespace MiteRia.Detector.Feature
{
    /// <summary>
    /// The detector feature: on the integrated microphone array it serves the detector RPC calls
    /// through the detector controller, otherwise through the dummy proxy.
    /// </summary>
    public class DetectorFeature : FeatureTemplate, IDetectorFeature
    {
        private readonly IDetectorFeatureBuilder m_featureBuilder;

        /// <summary>
        /// These stay null until the builder assigns them.
        /// </summary>
        public IDvdRegistryController DvdRegistryControl { get; set; }
        public IVerificationDispatcher VerifDispatcher { get; set; }
        public IDvdClientWrapper DvdClient { get; set; }
        public ICaptureStreamingClient CaptureStreamingClient { get; set; }
        public IStreamingClient AudioStreamClient { get; set; }
        public ICoreParametersHandler CoreParamsHandler { get; set; }
        public IDetectorParameterHandler DetectorParamHandler { get; set; }
        public IDetectorsClientsManager ClientsManager { get; set; }
        public IKsPropertyWrapper KsPropertyWrapper { get; set; }
        public IIntelAudioProcessingKsProperty IapKsProperty { get; set; }
        public IDetectorController Controller { get; set; }
        public IRpcDetectorProxy RpcProxy { get; set; }
        public IDetectorCapabilityReader CapsReader { get; set; }

        /// <summary>
        /// Nothing in this class clears the flag, so it stays true after UninitializeFeature.
        /// </summary>
        public bool IsInitialized => m_isInitialized;

        public event EventHandler Initialized;

        public DetectorFeature(IDetectorFeatureBuilder _featureBuilder, IEndpointDeviceManager _endpointManager, IMicrophoneAccessVerifier _micVerifier)
            : base(_endpointManager, _micVerifier, ServiceLogComponentsMask.Detector)
        {
            m_featureBuilder = _featureBuilder;
        }

        protected override void InitializeFeature(IKsEndpointProxy _endpoint)
        {
            // A failed build may leave some properties set; UninitializeFeature's null checks cope
            // with that.
            if (!m_featureBuilder.Build(this, _endpoint))
            {
                throw new Exception($"{Name} build failed.");
            }

            if (!Controller.Initialize())
            {
                throw new Exception("Initialize detector controller failed.");
            }

            // The proxy starts only after the controller is ready, so the first RPC call finds an
            // initialized controller.
            RpcProxy.Init();

            // Set before the event, so a dependent feature woken by it sees the feature initialized.
            m_isInitialized = true;
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        protected override void UninitializeFeature()
        {
            // The RPC proxy goes first so no call reaches the parts disposed below.
            RpcProxy?.Dispose();
            RpcProxy = null;

            // Cleanup releases the clients and stops streaming through the capture and library
            // clients, so it must come before those two are disposed.
            Controller?.Cleanup();
            Controller = null;

            CaptureStreamingClient?.Dispose();
            CaptureStreamingClient = null;

            // The library client goes last because the streaming client and the controller both
            // used it.
            DvdClient?.Dispose();
            DvdClient = null;
        }

        public override Action<object> GetFunctionDelegate(CoreEventType _eventType)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Requested delegate for event type: {_eventType}.", ServiceLogComponentsMask.Detector);
            // The detector feature reacts to no core events.
            return (_o) => { return; };
        }

        protected override IEndpointSelector GetEndpointSelector()
        {
            return new IntegratedArraySelector();
        }

        protected override void InitDummyProxy()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Initializing detector dummy rpc proxy.", ServiceLogComponentsMask.Detector);
            // The dummy proxy gets a fresh RPC server wrapper and no controller.
            RpcProxy = new DummyDetectorProxy(new RpcServerDetectorWrapper());
            RpcProxy.Init();
        }
    }
}
