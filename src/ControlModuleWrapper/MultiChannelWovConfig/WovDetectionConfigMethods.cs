/*
 * Declares the ControlModule.dll entry points for one native key-phrase detection configuration,
 * which WovDetectionConfig uses. CreateInstance returns a WovDetectionConfigSafeHandle that the
 * marshaler builds around the returned pointer. Dispose takes a raw IntPtr so that safe handle can
 * release the instance. The setters take the handle plus a value, a MemoryRegion or another native
 * handle. The getters return scalars or fill a MemoryRegion or a speaker config handle through out
 * parameters.
 */
using MiteRia.DataTypes;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Holds only static externs and no state. Compensation start and end travel as two separate
    /// int values, and a speaker config is looked up by a uint id.
    /// </summary>
    public class WovDetectionConfigMethods
    {
        /// <summary>
        /// Native instance creator
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "CreateWovDetectionConfigInstance")]
        public static extern WovDetectionConfigSafeHandle CreateInstance();

        /// <summary>
        /// Native instance destructor
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeWovDetectionConfig")]
        public static extern void Dispose([In] IntPtr _handle);

        /// <summary>
        /// Sets keyphrase model
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetKeyPhraseModel")]
        public static extern void SetKeyPhraseModel([In] WovDetectionConfigSafeHandle _handle,
                                                    [In] MemoryRegion _keyPhraseModel);

        /// <summary>
        /// Sets speaker model configuration
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetSpeakerModelConfig")]
        public static extern void SetSpeakerModelConfig([In] WovDetectionConfigSafeHandle _handle,
                                                        [In] WovSpeakerModelConfigSafeHandle _speakerModelConfig);

        /// <summary>
        /// Sets keyphrase threshold
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetKeyPhraseThreshold")]
        public static extern void SetKeyPhraseThreshold([In] WovDetectionConfigSafeHandle _handle, [In] float _kpThreshold);

        /// <summary>
        /// Sets compensation details
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetCompensation")]
        public static extern void SetCompensation([In] WovDetectionConfigSafeHandle _handle, [In] int _start, [In] int _end);

        /// <summary>
        /// Gets keyphrase model
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetKeyPhraseModel")]
        public static extern void GetKeyPhraseModel([In] WovDetectionConfigSafeHandle _handle, [Out] out MemoryRegion _keyPhraseModel);

        /// <summary>
        /// Gets keyphrase threshold
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetKeyPhraseThreshold")]
        public static extern float GetKeyPhraseThreshold([In] WovDetectionConfigSafeHandle _handle);

        /// <summary>
        /// Gets startpoint componsation frames
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetStartpointCompensationFrames")]
        public static extern int GetStartpointCompensationFrames([In] WovDetectionConfigSafeHandle _handle);

        /// <summary>
        /// Gets endpoint compensation frames
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetEndpointCompensationFrames")]
        public static extern int GetEndpointCompensationFrames([In] WovDetectionConfigSafeHandle _handle);

        /// <summary>
        /// Gets specific speaker model configuration
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "GetSpeakerModelConfig")]
        public static extern void GetSpeakerModelConfig([In] WovDetectionConfigSafeHandle _handle,
                                                        [In] uint _speakerModelId,
                                                        [Out] out WovSpeakerModelConfigSafeHandle _keyPhraseModel);
    }
}
