/*
 * Public face of streaming: StartStream and StopStream return eAudioErrorCodes, and subscribers
 * get driver notifications, errors and default endpoint changes through events.
 */
using System;
using CalrinoAudioTypes;
using MiteRia.DataTypes;
using MiteRia.OedNotifications;

namespace MiteRia.Core.Controllers.StreamAndNotificationsControl
{
    public interface IStreamAndNotificationsManager
    {
        event EventHandler<OedNotification> OnDriverNotification;
        event EventHandler<eAudioErrorCodes> OnErrorEvent;
        event EventHandler<KsStatus> OnDefaultEndpointDeviceChanged;

        eAudioErrorCodes StartStream();
        eAudioErrorCodes StopStream();
    }

}
