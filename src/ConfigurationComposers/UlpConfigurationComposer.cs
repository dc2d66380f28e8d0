using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;

namespace MiteRia.ConfigurationComposers
{
    /// <summary>
    /// Composes the DSP package of the ultra low power stage, like the low power one.
    /// </summary>
    public class UlpConfigurationComposer : DspConfigurationComposer
    {
        public UlpConfigurationComposer(IDspPackageCreator _dspPackageCreator, IAudioRegistryController _registryController)
            : base(_dspPackageCreator, _registryController, ConfigurationStage.UltraLowPower) { }
    }
}
