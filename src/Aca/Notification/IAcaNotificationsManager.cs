/*
 * Source of ACA notifications. Initialize and Uninitialize bracket its use, and it exposes a wait
 * handle for SST notifications. It raises events for notifications and for default endpoint
 * changes, and disposal releases it.
 */
using System;
using System.Threading;
using MiteRia.Core.DriverRelatedStuff;
using MiteRia.OedNotifications;

namespace MiteRia.Aca.Notification
{
    public interface IAcaNotificationsManager : IDisposable
    {
        bool Initialize();
        bool Uninitialize();
        EventWaitHandle GetSstNotificationEventHandle();
        void ResetSstNotifications();
        event EventHandler<AcaNotification> OnAcaEventNotificationReceived;
        event EventHandler OnDefaultEndpointChanged;
    }
}
