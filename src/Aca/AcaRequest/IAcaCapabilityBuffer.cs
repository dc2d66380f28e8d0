/*
 * Holds the supported sounds added through AddSupportedSoundList and looks one up by module ID and
 * sound ID, using the Try pattern.
 */
using System;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaCapabilityBuffer
    {
        bool AreCapsPopulated { get; }
        AcaSoundList SupportedSoundList { get; }
        bool TryGetSupportedSound(Guid _moduleId, Guid _soundId, out AcaSoundDesc _supportedSound);
        void AddSupportedSoundList(AcaSoundList _acaSoundList);
    }
}
