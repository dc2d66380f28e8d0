/*
 * Request-tier configurator that arms the detector on the request's mode, has the detector library
 * build arming data for the request's sound list, and sends the first resulting blob, prefixed
 * with the mode Guid, to the driver. Teardown disarms the same mode. It reads the ModeId set by
 * AcaModeConfigurator, so it must follow that configurator in the list.
 */
using System.Collections.Generic;
using System.Linq;
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaDetectorDll;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.DataTypes;
using MiteRia.Aca.KsProperty;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaStreamManagement.StreamConfigurators
{
    public class BasicAcaFwBlobConfigurator : AcaStreamConfigurator
    {
        private IAcaKsProperty m_acaKsProperty;
        private IIntelIOCTLControl m_ioctlControl;
        private IAcaDetectorDllApi m_acaDetectorDllApi;
        public BasicAcaFwBlobConfigurator(IAcaKsProperty _acaKsProperty,
            IIntelIOCTLControl _ioctlControl,
            IAcaDetectorDllApi _acaDetectorDllApi)
            : base(AcaStreamConfiguratorType.Request, AcaStreamConfiguratorSequence.PreStreamCreation,
                   "BasicAcaFwBlobConfigurator")
        {
            m_acaKsProperty = _acaKsProperty;
            m_ioctlControl = _ioctlControl;
            m_acaDetectorDllApi = _acaDetectorDllApi;
        }

        protected override AcaStatus ConfigureMethod(IAcaPhysicalRequest _acaPhysicalRequest,
            IKsEndpointProxy _endpointProxy)
        {
            if (!IsRequired(_acaPhysicalRequest, _endpointProxy))
            {
                return AcaStatus.AcaStatusSuccess;
            }

            // Arming happens before the blobs are built, and each later failure returns its status
            // at once.
            var ret = m_acaKsProperty.AcaArm(_endpointProxy, _acaPhysicalRequest.ModeId);

            if (ret != AcaStatus.AcaStatusSuccess)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"AcaArm result: {ret}",
                    ServiceLogComponentsMask.AudioService);
                return ret;
            }

            var configurationBlobs = new AcaConfBlobList();

            var acaSoundList = new AcaSoundList(_acaPhysicalRequest.Description);

            ret = m_acaDetectorDllApi.ACADetectorBuildArmingData(
                _acaPhysicalRequest.Description.ModuleId, acaSoundList, out configurationBlobs);

            if (ret != AcaStatus.AcaStatusSuccess)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"ACADetectorBuildArmingData result: {ret}",
                    ServiceLogComponentsMask.AudioService);
                return ret;
            }

            // More than one blob only produces a warning; just the first one is sent.
            if (configurationBlobs.BlobsCount != 1)
            {
                AudioServiceLogger.Instance.LogWarningMessage(
                    $"ACADetectorBuildArmingData returns blobs count: {configurationBlobs.BlobsCount}",
                    ServiceLogComponentsMask.AudioService);
            }

            // An empty blob list is an error, which also ensures FirstOrDefault below has an
            // element to return.
            if (!configurationBlobs.ConfBlobs.Any())
            {
                AudioServiceLogger.Instance.LogErrorMessage("ACADetectorBuildArmingData returned no blobs",
                    ServiceLogComponentsMask.AudioService);
                return AcaStatus.AcaStatusError;
            }

            var blob = new List<byte>();

            // Guid.ToByteArray gives 16 bytes, so the buffer is the mode id followed by the blob;
            // for example, a 100-byte blob yields a 116-byte parameter.
            blob.AddRange(_acaPhysicalRequest.ModeId.ToByteArray());
            blob.AddRange(configurationBlobs.ConfBlobs.FirstOrDefault().ConfBlob);

            // Only a zero driver status maps to success; any other value becomes AcaStatusError.
            ret = m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_ACA, 1u, blob.ToArray(), false) == 0
                ? AcaStatus.AcaStatusSuccess
                : AcaStatus.AcaStatusError;

            return ret;
        }

        protected override AcaStatus DeConfigureMethod(IAcaPhysicalRequest _acaPhysicalRequest,
            IKsEndpointProxy _endpointProxy)
        {
            if (!IsRequired(_acaPhysicalRequest, _endpointProxy))
            {
                return AcaStatus.AcaStatusSuccess;
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Attempting to disarm aca on mode {_acaPhysicalRequest.ModeId}",
                ServiceLogComponentsMask.AudioService);
            // Because DeConfigure walks the list in reverse, this runs before the mode
            // configurator's teardown clears ModeId, so the disarm still names the armed mode.
            var ret = m_acaKsProperty.AcaDisarm(_endpointProxy, _acaPhysicalRequest.ModeId);

            if (ret != AcaStatus.AcaStatusSuccess)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"AcaDisarm result: {ret}",
                    ServiceLogComponentsMask.AudioService);
            }

            // A disarm failure is logged and returned, and the controller's DeConfigure still goes
            // on to the remaining configurators.
            return ret;
        }

        protected override bool IsRequired(IAcaPhysicalRequest _acaPhysicalRequest, IKsEndpointProxy _endpointProxy)
        {
            return true;
        }
    }
}
