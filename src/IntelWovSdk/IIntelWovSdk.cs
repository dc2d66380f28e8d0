namespace MiteRia.IntelWovSdk
{
    using MiteRia.DataTypes;

    /// <summary>
    /// Interface for wrapper around native intel_wov_sdk.lib calls
    /// </summary>
    public interface IIntelWovSdk
    {
        /// <summary>
        /// Initializes family for the session based on wov_init() function 
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus InitSession(ref uint _sessionID);

        /// <summary>
        /// Destroys a session by calling wov_destroy()
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        void DestroySession(uint _sessionID);

        /// <summary>
        /// Initializes library module for the session based on wov_module_init() function 
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <param name="_component">Library component</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus Init(uint _sessionID, IntelWovSdkComponent _component);

        /// <summary>
        /// Resets library module for the session based on wov_module_reset() function 
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <param name="_component">Library component</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus Reset(uint _sessionID, IntelWovSdkComponent _component);

        /// <summary>
        /// Passes value of the specified attribute based on wov_set_attribute() function
        /// </summary>
        /// <param name="_attributeID">Attribute's ID to be set</param>
        /// <param name="_value">Attribute's value</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus SetAttribute(IntelWovSdkConfigAttribute _attributeID, byte[] _value);

        /// <summary>
        /// Passes value of the specified binary attribute based on wov_set_bin_attribute() function
        /// </summary>
        /// <param name="_attributeID">Attribute's ID to be set</param>
        /// <param name="_blob">Attribute's value</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus SetBinAttribute(IntelWovSdkConfigBinAttribute _attributeID, byte[] _blob);

        /// <summary>
        /// Passes binary model to the library module based on wov_set_model() function
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <param name="_model">Mode</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus SetModel(uint _sessionID, byte[] _model);

        /// <summary>
        /// Passes threshold value for specified model to the library module based on wov_set_model_threshold() function
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <param name="_model_index">Model index</param>
        /// <param name="_threshold">Threshold value</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus SetModelThreshold(uint _sessionID, uint _model_index, float _threshold);

        /// <summary>
        /// Gets LPE data size from Library based on wov_prepare_compound_lpe_data_size() function
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <param name="_dataSize">Return LPE data size that the library needs to pass back in wov_prepare_compound_lpe_data() to get the content of the LPE file</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus GetLpeDataSize(uint _sessionID, ref uint _dataSize);

        /// <summary>
        /// Prepare LPE data from overlay SSE based on wov_prepare_compound_lpe_data() function
        /// </summary>
        /// <param name="_sessionID">Session ID</param>
        /// <param name="_lpeBuffer">Byte buffer for Library to write the LPE data</param>
        /// <returns>IntelWovSdk operation result status</returns>
        IntelWovSdkStatus PrepareLpeData(uint _sessionID, byte[] _lpeBuffer);
    }
}
