namespace MiteRia.Dvd.Registry
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Interface of DVD registry controller
    /// </summary>
    public interface IDvdRegistryController
    {
        /// <summary>
        /// Get detector engine library path
        /// </summary>
        /// <param name="_detectorId">The Detector engine identifier.</param>
        /// <returns>return the library path if succeeded, null otherwise</returns>
        string GetDetectorEngineDllPath(Guid _detectorId);        

        /// <summary>
        /// Get detector engine registry sub keys
        /// </summary>
        /// <returns>list of registry subkeys if succeeded, null otherwise</returns>
        List<Guid> GetDetectorsKeys();

        /// <summary>
        /// Gets the verification timeout.
        /// </summary>
        /// <returns>verification time out in case of success, zero otherwise</returns>
        uint GetVerificationTimeout();
        /// <summary>
        /// Gets the DVD DLL path.
        /// </summary>
        /// <returns>
        /// DVD DLL APB Path if succeeded, null otherwise
        /// </returns>
        string GetDvdDllPath();
    }
}
