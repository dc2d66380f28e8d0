/*
 * Builds WoV notification readers, choosing the notification handler from the registry: the legacy
 * handler using the listener when notification queues are unsupported, otherwise a queue handler
 * that reads FEATURE_WOV notifications through the IOCTL control delegate in the given handling
 * mode. Each reader is created with the factory's listener and still needs ConfigureWovEvent
 * before Start.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;
using MiteRia.DataTypes.OedNotificationTypes;
using MiteRia.Logger;
using MiteRia.OedNotifications;
using System;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public class WovNotificationReaderFactory : IWovNotificationReaderFactory
    {
        private IIntelListenerControl m_listener;
        private Func<IIntelIOCTLControl> m_ioctlControlGetDelegate;

        public WovNotificationReaderFactory(
            IIntelListenerControl _listener,
            Func<IIntelIOCTLControl> _ioctlControlGetDelegate)
        {
            m_listener = _listener;
            m_ioctlControlGetDelegate = _ioctlControlGetDelegate;
        }

        public IWovNotificationReader Create(
            IAudioRegistryController _registryController,
            OedNotificationsHandlingModes _handlingMode = OedNotificationsHandlingModes.Threshold)
        {
            INotificationHandler handler;

            if (!_registryController.GetNotificationQueueSupport())
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Wov notification queue not supported.",
                    ServiceLogComponentsMask.SNReaders);

                handler = new LegacyWovNotificationHandler(m_listener);
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Wov notification queue supported.",
                    ServiceLogComponentsMask.SNReaders);

                handler = new QueueNotificationHandler(_handlingMode, 
                    m_ioctlControlGetDelegate, IOCTL_FEATURE.FEATURE_WOV);
            }

            return new WovNotificationReader(m_listener, handler);
        }
    }
}
