/*
 * Bridges native key phrase callbacks to managed code. The constructor creates a native event
 * handler and wraps the private KeyPhraseDetected and KeyPhraseTimeout methods in delegates kept
 * in fields. It then registers those delegates on the native handle. When native code calls them,
 * they invoke whatever is assigned to OnKeyPhraseDetection or OnKeyPhraseTimeout.
 */
using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class UtteranceCollectorEventHandler : IUtteranceCollectorEventHandler
    {
        public UtteranceCollectorEventHandlerSafeHandle Handle { get; }

        #region Delegate definition
        /// <summary>
        /// Native code keeps only function pointers to these delegates, so this handler object must
        /// stay reachable for as long as the native side may call back.
        /// </summary>
        private KeyPhraseDetectionDelegate m_keyPhraseDetectionDelegate;
        private Action m_keyPhraseTimeoutDelegate;
        /// <summary>
        /// The parameter list defines the marshalled callback layout and has to match what the
        /// native detection callback passes.
        /// </summary>
        public delegate void KeyPhraseDetectionDelegate(MemoryRegion _uteranceData, char _channelId, MemoryRegion _rms, short _audioQuality);
        #endregion // Delegate definition

        #region Exposed event
        /// <summary>
        /// A plain settable property rather than an event, so assigning it replaces any handler
        /// that was set before.
        /// </summary>
        public EventHandler<UtteranceEventArgs> OnKeyPhraseDetection { get; set; }
        #endregion // Exposed event

        #region Exposed event
        public EventHandler OnKeyPhraseTimeout { get; set; }
        #endregion // Exposed event

        public UtteranceCollectorEventHandler()
        {
            Handle = ControlModuleException.CatchDllException(() => 
                UtteranceCollectorEventHandlerMethods.CreateInstance());
            // Save refernce to delegate - required to make sure it doesn't get disposed
            m_keyPhraseDetectionDelegate = new KeyPhraseDetectionDelegate(KeyPhraseDetected);
            m_keyPhraseTimeoutDelegate = new Action(KeyPhraseTimeout);

            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorEventHandlerMethods.SetOnKeyPhraseDetectedDelegate(Handle, m_keyPhraseDetectionDelegate));

            ControlModuleException.CatchDllException(() =>
                UtteranceCollectorEventHandlerMethods.SetOnKeyPhraseTimeoutDelegate(Handle, m_keyPhraseTimeoutDelegate));
        }


        private void KeyPhraseDetected(MemoryRegion _uteranceData,
            char _channelId,
            MemoryRegion _rms,
            short _audioQuality)
        {
            // With no handler assigned, the detection is dropped; otherwise the raw arguments are
            // wrapped in a new UtteranceEventArgs for each call.
            OnKeyPhraseDetection?.Invoke(this, new UtteranceEventArgs(_uteranceData, _channelId, _rms, _audioQuality));
        }

        private void KeyPhraseTimeout()
        {
            OnKeyPhraseTimeout?.Invoke(this, EventArgs.Empty);
        }
    }
}
