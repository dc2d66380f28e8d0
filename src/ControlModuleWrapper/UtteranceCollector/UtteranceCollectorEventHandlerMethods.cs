/*
 * P/Invoke declarations that create and dispose the native event handler and register the managed
 * callback delegates on it.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorEventHandlerMethods
    {
        [DllImport("ControlModule.dll", EntryPoint = "CreateUtteranceCollectorEventHandlerInstance")]
        public static extern UtteranceCollectorEventHandlerSafeHandle CreateInstance();

        [DllImport("ControlModule.dll", EntryPoint = "DisposeUtteranceCollectorEventHandlerInstance")]
        public static extern void Dispose(IntPtr _handle);

        /// <summary>
        /// The marshaller turns the delegate into a function pointer that stays valid only while
        /// the delegate is alive, which is why UtteranceCollectorEventHandler keeps it in a field.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetOnKeyPhraseDetectedDelegate")]
        public static extern void SetOnKeyPhraseDetectedDelegate(
            UtteranceCollectorEventHandlerSafeHandle _handle,
            UtteranceCollectorEventHandler.KeyPhraseDetectionDelegate keyPhraseDetectionDelegatePtr);
        /// <summary>
        /// The Action is marshalled as a parameterless void callback.
        /// </summary>
        [DllImport("ControlModule.dll", EntryPoint = "SetOnKeyPhraseTimeoutDelegate")]
        public static extern void SetOnKeyPhraseTimeoutDelegate(
            UtteranceCollectorEventHandlerSafeHandle _handle,
            Action _keyPhraseTimeoutDelegate);
    }
}
