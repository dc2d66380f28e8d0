/*
 * Chooses the request class from the sound type. AcaContext sounds become AcaPoolRequest objects
 * that share the factory's delegate, and every other type becomes an AcaSoundRequest.
 */
using MiteRia.Aca.DataTypes;
using System;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public class AcaRequestFactory : IAcaRequestFactory
    {
        private SeppukuDelegate m_commitSeppuku;

        public AcaRequestFactory(SeppukuDelegate _commitSeppuku)
        {
            m_commitSeppuku = _commitSeppuku;
        }

        public IAcaLogicalRequest CreateAcaRequest(Guid _appId, AcaSoundDesc _supportedSound)
        {
            IAcaLogicalRequest returnRequest;
            // Only the sound type decides; the module and sound ids are copied into the new
            // request unchanged.
            if (_supportedSound.SoundType == AcaSoundType.AcaContext)
            {
                returnRequest = new AcaPoolRequest(_appId, _supportedSound.ModuleId, _supportedSound.SoundId, m_commitSeppuku);
            }
            else
            {
                returnRequest = new AcaSoundRequest(_appId, _supportedSound.ModuleId, _supportedSound.SoundId);
            }

            return returnRequest;
        }
    }
}
