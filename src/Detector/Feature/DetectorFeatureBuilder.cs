/*
 * Creates the detector parts in dependency order and assigns each to the feature before the next
 * is built, so every constructor receives parts that already exist. One library client is shared
 * by the streaming client, the parameter handler and the controller. One verification dispatcher
 * is shared by the streaming client and the clients manager. An exception at any step is logged
 * and becomes false, and the parts assigned before it stay on the feature.
 */
using System;
using MiteRia.ControlModuleWrapper.CaptureAudioClient;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.Controllers.StreamAndNotifications.StreamingClient;
using MiteRia.Controllers.StreamAndNotifications.StreamVerifier;
using MiteRia.Core;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.DetectionVerification;
using MiteRia.Detector.DetectorClient;
using MiteRia.Detector.Parameter;
using MiteRia.Detector.RPC;
using MiteRia.Detector.Streaming;
using MiteRia.Dvd.Registry;
using MiteRia.Logger;

namespace MiteRia.Detector.Feature
{
    /// <summary>
    /// Builds the detector feature's parts from the service core, each from the ones built before.
    /// </summary>
    public class DetectorFeatureBuilder : IDetectorFeatureBuilder
    {
        private readonly IServiceCore m_serviceCore;

        public DetectorFeatureBuilder(IServiceCore _serviceCore)
        {
            m_serviceCore = _serviceCore;
        }

        public bool Build(IDetectorFeature _detectorFeature, IKsEndpointProxy _endpointProxy)
        {
            try
            {
                var registry = m_serviceCore.RegistryController;
                // Detector keys are subkeys of the IOCTL device key, which the state key cannot
                // stand in for, so the engine paths are read from the device key as well.
                var ioctlRegistryReader = new IoctlRegistryReaderIsolation(m_serviceCore.IoctlManager.GetIoctlControl(IoctlControlType.Oed).GetDevicePath());
                // Combines the device-key reader with the core's library registry reader and key
                // enumerator.
                _detectorFeature.DvdRegistryControl = new DvdRegistryController(ioctlRegistryReader, registry.DvdRegistryReader, registry.IoctlRegistryKeyEnumerator);
                _detectorFeature.VerifDispatcher = new VerificationDispatcher();
                // The library client takes its init configuration from the registry controller
                // built just above.
                _detectorFeature.DvdClient = new DvdClientWrapper(new DvdMethodsWrapper(), new DvdInitConfigFactory(_detectorFeature.DvdRegistryControl));
                // The capture client gets a discontinuity check with the MaxDiscontinuedChunks
                // limit.
                _detectorFeature.CaptureStreamingClient = new CaptureStreamingClient(new CaptureAudioClientWrapper(), new DiscontinuityVerifier(DetectorConstants.MaxDiscontinuedChunks));
                _detectorFeature.AudioStreamClient = new DvdAudioStreamingClient(_detectorFeature.DvdClient, _detectorFeature.VerifDispatcher, _endpointProxy, _detectorFeature.CaptureStreamingClient);
                _detectorFeature.DetectorParamHandler = new DvdDllModuleParameterHandler(_detectorFeature.DvdClient);
                // The core handler is layered on the module parameter handler, so both reach the
                // same library client.
                _detectorFeature.CoreParamsHandler = new DvdCoreParametersHandler(_detectorFeature.DetectorParamHandler);
                // This is the same dispatcher instance the streaming client was given.
                _detectorFeature.ClientsManager = new DetectorsClientsManager(new DetectorsClientFactory(), _detectorFeature.VerifDispatcher);
                _detectorFeature.Controller = new DetectorController(_detectorFeature.DvdClient, _detectorFeature.AudioStreamClient, _detectorFeature.ClientsManager,
                    _detectorFeature.CoreParamsHandler, _detectorFeature.DetectorParamHandler);
                _detectorFeature.RpcProxy = new RpcDetectorProxy(_detectorFeature.Controller, new RpcServerDetectorWrapper());
            }
            catch (Exception e)
            {
                // Interpolating the exception includes its type, message and stack trace.
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to build {nameof(DetectorFeature)}: {e}.", ServiceLogComponentsMask.Detector);
                return false;
            }

            return true;
        }
    }
}
