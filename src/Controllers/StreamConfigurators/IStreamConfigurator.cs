/*
 * Contract for a named stream-configuration step. IsRequired decides from device configuration,
 * speech mode and phase whether the step applies. Configure applies it, and Reset clears it.
 */
using System;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.StreamConfigurators
{
    /// <summary>
    /// Values are distinct bits, so phases combine; for example, PreStreamCreation |
    /// PostStreamCreation = 6.
    /// </summary>
    [Flags]
    public enum ConfigurationPhase
    {
        WovConfigurationUpdate = 1,
        PreStreamCreation = 2,
        PostStreamCreation = 4
    }

    public interface IStreamConfigurator
    {
        bool IsRequired(KsStatus _deviceConfiguration, eIntcSpeechMode _mode, ConfigurationPhase _phase);
        void Configure(KsStatus _deviceConfiguration);
        string Name { get; }
        void Reset();
    }
}
