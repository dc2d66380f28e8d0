/*
 * Contract for applying endpoint device data and adding personal-assistant models from a
 * directory.
 */
using MiteRia.DataTypes;

namespace MiteRia.Controllers
{
    public interface IWupConfigurator
    {
        void SetConfiguration(EndpointDeviceData _endpointData);
        void AddPersonalAssistant(string _paModelsDir);
    }
}
