/*
 * Declares audio device enumeration, retrieval of the endpoints as an EndpointProxy list, and
 * adding or removing a device by id.
 */
namespace MiteRia.ControlModuleWrapper
{
    using System.Collections.Generic;
    using MiteRia.DataTypes;

    public interface IEndpointDeviceManagerWrapper
    {
        void EnumerateAudioDevices();

        bool GetEndpoints(out List<EndpointProxy> _endpointProxyList);

        bool AddDevice(string _deviceId);

        void RemoveDevice(string _deviceId);
    }
}
