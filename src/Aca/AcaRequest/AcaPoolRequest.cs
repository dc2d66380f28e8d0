/*
 * Request used for AcaContext sounds. Setting detection details can stop it and pass either its
 * physical request or itself to the SeppukuDelegate given at construction.
 */
using MiteRia.Aca.DataTypes;
using FenmeDor.DataTypes;
using System;

namespace MiteRia.Aca.AcaRequest
{
	public class AcaPoolRequest : AcaLogicalRequest
	{
		private SeppukuDelegate m_commitSeppuku;

		public AcaPoolRequest(Guid _appId, Guid _moduleId, Guid _soundId, SeppukuDelegate _commitSeppuku)
            : base(_appId, _moduleId, _soundId, "AcaPoolRequest")
		{
            m_commitSeppuku = _commitSeppuku;
		}

        /// <summary>
        /// With non-null details, the request stops and passes its physical request to the delegate
        /// only when that request reports HasReferences as false; a missing physical request skips
        /// the call. With null details after earlier non-null ones, it passes itself. The stored
        /// details are replaced in every case.
        /// </summary>
        public override void SetDetectionDataDetails(IAcaDetectionDetails _detectionDataDetails)
        {
            if (_detectionDataDetails != null)
            {
                Stop();
                if (PhysicalRequest?.HasReferences == false)
                {
                    m_commitSeppuku(PhysicalRequest);
                }
            }
            else if (m_detectionDetails != null)
            {
                m_commitSeppuku(this);  
            }

            m_detectionDetails = _detectionDataDetails;
        }
	}
}
