namespace MiteRia.Detector.DetectorClient
{
    /// <summary>
    /// DetectorsClientFactory interface
    /// </summary>
    public interface IDetectorsClientFactory
    {
        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <param name="_verificationDispatcher">The verification dispatcher.</param>
        /// <returns>IDetectorsClient object </returns>
        IDetectorsClient CreateDetectorsClient(IVerificationDispatcher _verificationDispatcher);
    }
}
