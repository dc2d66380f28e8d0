namespace MiteRia.Aca2.Aca2Result
{
    using MiteRia.Detector;

    /// <summary>
    /// Turns engine results into per-client notifications.
    /// </summary>
    public interface IAca2ResultInterpreter
    {
        /// <summary>
        /// This API translates Detector Engine status to Detector Common status.
        /// Please note that for every algorithm requiring confirmation only clients 
        /// registered within given confirmation group will receive notification.
        /// </summary>
        /// <param name="_detectorEngineStatus">Detector Engine input result</param>
        /// <param name="_acaDetectorReportsHeader">Output aca notification header. 
        /// If _acaEvents variable within _acaDetectorReportsHeader is equal to 0, then _acaDetectorResults will be empty.
        /// </param>
        /// <param name="_acaDetectorResults">This param represents activation results for all registered scenes</param>
        void GetAcaStatusFromDetectorStatus(Calrino_Detector_Engine_Status _detectorEngineStatus, out AcaDetectorReportsHeader _acaDetectorReportsHeader, out AcaDetectorResult[] _acaDetectorResults);
    }
}
