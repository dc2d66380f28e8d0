/*
 * Abstract base for configuration composers: stores the stage passed to the constructor and leaves
 * Get and Refresh to each subclass.
 */
using MiteRia.MultiPa;
using MiteRia.DataTypes;

namespace MiteRia.ConfigurationComposers
{
    public abstract class ConfigurationComposer : IWovConfigurationObjectComposer
    {
        public ConfigurationStage Stage { get; private set; }
        public ConfigurationComposer(ConfigurationStage _stage)
        {
            Stage = _stage;
        }

        public abstract object Get();
        public abstract bool Refresh(IWovConfiguration _configuration);
    }
}
