/*
 * Global-tier configurator that registers the notifications manager's event handle with the driver
 * through an ACA feature parameter, and unregisters it on teardown. IsConfigured guards both
 * directions, so a repeated Configure after a successful register, or a repeated teardown, makes
 * no driver call.
 */
using System;
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaRequest;
using MiteRia.Aca.DataTypes;
using MiteRia.Aca.Notification;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaStreamManagement.StreamConfigurators
{
    public class AcaNotificationHandleConfigurator : AcaStreamConfigurator
    {
        private IIntelIOCTLControl m_ioctlControl;
        private IAcaNotificationsManager m_notificationManager;

        public AcaNotificationHandleConfigurator(IIntelIOCTLControl _ioctlControl,
            IAcaNotificationsManager _acaNotificationsManager) : base(AcaStreamConfiguratorType.Global,
                                                                      AcaStreamConfiguratorSequence.PreStreamCreation,
                                                                      "AcaNotificationHandleConfigurator")
        {
            m_ioctlControl = _ioctlControl;
            m_notificationManager = _acaNotificationsManager;
        }

        protected override AcaStatus ConfigureMethod(IAcaPhysicalRequest _acaPhysicalRequest,
            IKsEndpointProxy _endpointProxy)
        {
            // A second Configure while the handle is registered succeeds without calling the
            // driver again.
            if (IsConfigured)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Already configured.",
                    ServiceLogComponentsMask.AcaStreamConfiguration);
                return AcaStatus.AcaStatusSuccess;
            }

            var eventHandle = m_notificationManager.GetSstNotificationEventHandle().SafeWaitHandle.DangerousGetHandle();
            AudioServiceLogger.Instance.LogInfoMessage($"Registering handle: {eventHandle}",
                ServiceLogComponentsMask.AcaStreamConfiguration);

            // The handle is widened through long to ulong so that BitConverter always yields 8
            // bytes, even in a 32-bit process where IntPtr is 4 bytes; the bytes come out in
            // machine byte order.
            var status =
                m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_ACA, 2u,
                    BitConverter.GetBytes((ulong) (long) eventHandle), false);

            AudioServiceLogger.Instance.LogInfoMessage(
                $"Aca register event handle call ended with result: {status}",
                ServiceLogComponentsMask.AcaStreamConfiguration);

            var ret = AcaStatus.AcaStatusError;
            // Only a zero driver status counts as success and marks the handle registered; any
            // other value leaves IsConfigured false, so the next Configure tries again.
            if (status == 0)
            {
                ret = AcaStatus.AcaStatusSuccess;
                IsConfigured = true;
            }

            return ret;
        }

        protected override AcaStatus DeConfigureMethod(IAcaPhysicalRequest _acaPhysicalRequest,
            IKsEndpointProxy _endpointProxy)
        {
            if (!IsConfigured)
            {
                return AcaStatus.AcaStatusSuccess;
            }

            // The unregister call carries a single zero byte rather than the handle.
            var buffer = new byte[1];

            var status = m_ioctlControl.SetBigParameter(IOCTL_FEATURE.FEATURE_ACA, 3u, buffer, false);

            AudioServiceLogger.Instance.LogInfoMessage(
                $"Aca unregister event handle call ended with result: {status}",
                ServiceLogComponentsMask.AcaStreamConfiguration);

            // Cleared before the status is checked, so a failed unregister is still treated as
            // done and a later DeConfigure returns success without calling the driver.
            IsConfigured = false;

            if (status != 0)
            {
                return AcaStatus.AcaStatusError;
            }

            return AcaStatus.AcaStatusSuccess;
        }

        protected override bool IsRequired(IAcaPhysicalRequest _acaPhysicalRequest, IKsEndpointProxy _endpointProxy)
        {
            return true;
        }
    }
}
