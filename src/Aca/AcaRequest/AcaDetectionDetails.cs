using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    /// <summary>
    /// A verified detection with the performance counter values of its start and end.
    /// </summary>
    public class AcaDetectionDetails : IAcaDetectionDetails
    {
        public AcaDetection AcaDetectionData { get; }
        public ulong DetectionStartPc { get; }
        public ulong DetectionEndPc { get; }

        public AcaDetectionDetails(AcaDetection _acaDetectionData, ulong _detectionStartPc, ulong _detectionEndPc)
        {
            AcaDetectionData = _acaDetectionData;
            DetectionStartPc = _detectionStartPc;
            DetectionEndPc = _detectionEndPc;
        }
    }
}
