/*
 * Keeps the sound list reported by the detector and looks up entries in it by module and sound
 * identifiers. A list is stored only when its SoundsList is non-null, and AreCapsPopulated becomes
 * true at that point.
 */
using System;
using System.Linq;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public class AcaCapabilityBuffer : IAcaCapabilityBuffer
    {
        public bool AreCapsPopulated { get; private set; }
        public AcaSoundList SupportedSoundList { get; private set; }

        /// <summary>
        /// Returns true only when a matching entry exists. A miss, or no stored list, leaves the
        /// out value equal to default(AcaSoundDesc), which is exactly what the final check compares
        /// against.
        /// </summary>
        public bool TryGetSupportedSound(Guid _moduleId, Guid _soundId, out AcaSoundDesc _supportedSound)
        {
            _supportedSound = new AcaSoundDesc();
            if (SupportedSoundList.SoundsList != null)
            {
                _supportedSound = SupportedSoundList.SoundsList.FirstOrDefault(
                    (sound) => sound.ModuleId == _moduleId && sound.SoundId == _soundId);
            }

            return !_supportedSound.Equals(default(AcaSoundDesc));
        }


        public void AddSupportedSoundList(AcaSoundList _acaSoundList)
        {
            if (_acaSoundList.SoundsList != null)
            {
                SupportedSoundList = _acaSoundList;
                AreCapsPopulated = true;
            }
        }

    }
}
