/*
 * Notification source signalled through a ready event: callers wait on the handle, then pull a
 * notification with GetNotification, whose bool result reports success.
 */
using System;
using System.Threading;
using MiteRia.OedNotifications;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public interface INotificationHandler : IDisposable
    {
        EventWaitHandle GetNotificationReadyEvent();
        bool GetNotification(out OedNotification _notification);

        void HandleEvent();

        void Stop();

        void ResetNotifications();
    }
}
