/*
 * Receives a detector verification status through one callback method.
 */
namespace MiteRia.Detector.DetectorClient
{
    using static MiteRia.DetectionVerification.DvdTypes;

    /// <summary>
    /// Verification handler interface.
    /// </summary>
    public interface IVerificationHandler
    {
        void ReportStatus(Calrino_DV_Detector_Status _status);
    }
}
