/*
 * For a given assistant and channel count, supplies both the preprocessing configuration and the
 * preprocessing library client, so each assistant and channel layout can get its own.
 */
using MiteRia.Controllers.PreProcessingControl.Configuration;
using MiteRia.MultiPa;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;
using MiteRia.ControlModuleWrapper;

namespace MiteRia.Controllers.PreProcessingControl
{
    public interface IMultiPpDllControllerV2
    {
        PpConfiguration GetPpConfiguration(PersonalAssistant _assistant, int _channelsCount);
        IPpDllClient GetPpDllClient(PersonalAssistant _assistant, int _channelsCount);
    }
}
