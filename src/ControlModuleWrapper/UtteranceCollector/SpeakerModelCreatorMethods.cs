/*
 * P/Invoke entry points for the native speaker model creator, addressed by a raw IntPtr instead of
 * a safe handle.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class SpeakerModelCreatorMethods
    {
        // Factory
        [DllImport("ControlModule.dll", EntryPoint = "CreateSpeakerModelCreatorInstance")]
        public static extern IntPtr CreateInstance(SpeakerModelCreatorConfigSafeHandle _configHandle, ref IntPtr _logger);

        /// <summary>
        /// Needs both pointers that CreateInstance produced: the instance itself and the logger
        /// written through its ref argument.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeSpeakerModelCreatorInstance")]
        public static extern void Dispose(IntPtr _handle, IntPtr _logger);

        [DllImport("ControlModule.dll", EntryPoint = "AddUtteranceData")]
        public static extern MultiChannelWovStatusCode AddUtteranceData(IntPtr _handle, MemoryRegion _utteranceData);

        /// <summary>
        /// The output region is passed by ref so native code can write the trained model's region
        /// back.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "TrainModel")]
        public static extern MultiChannelWovStatusCode TrainModel(IntPtr _handle, ref MemoryRegion _output);
    }
}
