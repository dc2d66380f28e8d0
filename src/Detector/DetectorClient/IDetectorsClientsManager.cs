namespace MiteRia.Detector.DetectorClient
{
    using System;
    using System.Collections.Generic;
    using MiteRia.Detector;

    /// <summary>
    /// Detectors client manager interface.
    /// Keep all of detectors client
    /// </summary>
    public interface IDetectorsClientsManager
    {
        /// <summary>
        /// Get all detectors client if exist
        /// </summary>
        /// <returns>list of all guid client</returns>
        List<Guid> GetDetectorsClients();
        /// <summary>
        /// Provide a detector client that belong to the given Id
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        /// <returns>IDetectorsClient</returns>
        IDetectorsClient GetDetectorsClient(Guid _appId);
        /// <summary>
        /// Return true if the given detector is armed.
        /// </summary>
        /// <param name="_detectorId">The detector identifier.</param>
        /// <returns>true if armed.</returns>
        bool IsAnyArmed(Guid _detectorId);
        /// <summary>
        /// Release all detectors client
        /// </summary>
        void ReleaseAll();
        /// <summary>
        /// Release detecor client that belong to the given Id
        /// </summary>
        /// <param name="_appId">The application identifier.</param>
        void ReleaseClient(Guid _appId);
    }

}
