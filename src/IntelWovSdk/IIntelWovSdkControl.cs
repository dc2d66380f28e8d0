namespace MiteRia.IntelWovSdk
{
    using System.Collections.Generic;
    using MiteRia.DataTypes;

    /// <summary>
    /// WOV SDK Control interface
    /// </summary>
    public interface IIntelWovSdkControl
    {
        /// <summary>
        /// Calls Blobpacker's wov_prepare_blob() function 
        /// </summary>
        /// <param name="_acousticModelPath">Path to Acoustic model</param>
        /// <param name="_constraintsFilePath">Path to constraints file</param>
        /// <param name="_assistantsModels">Paths to phrase models (SSEs)</param>
        /// <param name="_blob">[OUT] Byte array with LPE package</param>
        /// <returns>Status indicating if LPE package was prepared properly</returns>
        IntelWovSdkStatus PrepareLpePackage(string _acousticModelPath, string _constraintsFilePath, IEnumerable<string> _assistantsModels, out byte[] _blob);
    }
}
