using System;
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaStreamManagement;

namespace MiteRia.Aca.AcaRequest
{
    /// <summary>
    /// The detection of one sound on the device, shared by the logical requests of every app that
    /// asked for it: the first Start starts it on the stream controller, the Stop of the last one
    /// stops it.
    /// </summary>
    public class AcaPhysicalRequest : AcaRequest, IAcaPhysicalRequest
    {
        public Guid ModeId { get; set; }
        public bool HasReferences => m_references > 0;

        private IAcaStreamController m_streamController;
        private int m_references;

        public AcaPhysicalRequest(AcaSoundDesc _description, IAcaStreamController _streamController)
            : base(Guid.Empty, _description, "AcaPhysicalRequest")
        {
            m_streamController = _streamController;
        }

        public override AcaStatus Start()
        {
            var status = HasReferences ? AcaStatus.AcaStatusSuccess : m_streamController.StartRequest(this);
            if (status == AcaStatus.AcaStatusSuccess)
            {
                m_references++;
            }
            return status;
        }

        /// <summary>
        /// A Stop without a reference left (a pool request stops on its detection and again when
        /// it is removed) changes nothing.
        /// </summary>
        public override AcaStatus Stop()
        {
            if (!HasReferences)
            {
                return AcaStatus.AcaStatusSuccess;
            }
            m_references--;
            return HasReferences ? AcaStatus.AcaStatusSuccess : m_streamController.StopRequest(this);
        }
    }
}
