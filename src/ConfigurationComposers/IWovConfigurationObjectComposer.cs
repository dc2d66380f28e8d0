/*
 * Contract for a per-stage composer: Refresh takes a WoV configuration, and Get returns the
 * composed object as an untyped value.
 */
using MiteRia.DataTypes;
using MiteRia.MultiPa;

namespace MiteRia.ConfigurationComposers
{
    public interface IWovConfigurationObjectComposer
    {
        ConfigurationStage Stage { get; }

        bool Refresh(IWovConfiguration _configuration);

        object Get();
    }
}
