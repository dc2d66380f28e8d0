/*
 * Reads WoV notifications. ConfigureWovEvent prepares the event, and Start and Stop control
 * reading while IsRunning reflects it. Callers wait on the ready event before pulling a
 * notification; the factory builds a reader from a registry controller.
 */
using System;
using System.Threading;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes.OedNotificationTypes;
using MiteRia.OedNotifications;

namespace MiteRia.Controllers.StreamAndNotifications
{
    public interface IWovNotificationReader : IDisposable
    {
        bool IsRunning { get; }
        bool ConfigureWovEvent();
        EventWaitHandle GetNotificationReadyEvent();
        bool GetWovNotification(out OedNotification _notification);
        bool Start();
        void Stop();
        void ResetNotifications();
    }

    public interface IWovNotificationReaderFactory
    {
        /// <summary>
        /// When no handling mode is passed, it defaults to Threshold.
        /// </summary>
        IWovNotificationReader Create(IAudioRegistryController _registryController, OedNotificationsHandlingModes _handlingMode =  OedNotificationsHandlingModes.Threshold);
    }
}
