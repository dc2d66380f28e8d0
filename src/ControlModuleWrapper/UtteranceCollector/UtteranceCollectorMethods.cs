/*
 * P/Invoke entry points for the native utterance collector, addressed by a raw IntPtr instead of a
 * safe handle.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorMethods
    {
        // Factory
        [DllImport("ControlModule.dll", EntryPoint = "CreateUtteranceCollectorInstance")]
        public static extern IntPtr CreateInstance(
            UtteranceCollectorConfigSafeHandle _configHandle,
            UtteranceCollectorEventHandlerSafeHandle _eventHandlerHandle,
            ref IntPtr _logger);

        /// <summary>
        /// Needs the same logger pointer that CreateInstance wrote through its ref parameter.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "DisposeUtteranceCollectorInstance")]
        public static extern void Dispose(
            IntPtr _collectorHandle,
            IntPtr _logger);

        [DllImport("ControlModule.dll", EntryPoint = "StartUtteranceEnrollment")]
        public static extern MultiChannelWovStatusCode StartUtteranceEnrollment(IntPtr _collectorHandle);

        /// <summary>
        /// The buffer crosses by value as a MemoryRegion, and the native status code is returned
        /// unchanged.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "Feed")]
        public static extern MultiChannelWovStatusCode Feed(IntPtr _collectorHandle,
            MemoryRegion _dataBuffer);
    }
}
