/*
 * Builds a DetectorsClient for a dispatcher, giving each new client its own freshly created
 * DetectorsClientStatusReporter.
 */
namespace MiteRia.Detector.DetectorClient
{
    class DetectorsClientFactory : IDetectorsClientFactory
    {
        public IDetectorsClient CreateDetectorsClient(IVerificationDispatcher _verificationDispatcher)
        {
            return new DetectorsClient(_verificationDispatcher, new DetectorsClientStatusReporter());
        }
    }
}
