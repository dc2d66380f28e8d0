/*
 * Creates a native diarization event handler whose result callback points back into this object,
 * and passes each result it delivers to every registered IDiarizationCallbackProcessor.
 * GetSafeHandle exposes the native handler so it can be given to the pipeline init call, and
 * AddHandler and RemoveHandler manage the list of receivers.
 */
namespace MiteRia.Diarization
{
    using MiteRia.ControlModuleWrapper;
    using MiteRia.Logger;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public class DiarizationModuleEventHandler : IDiarizationModuleEventHandler
    {
        public delegate void NewDiarizationModuleResultAvailableDelegate(DiarizationTypes.DiarizationModuleResult result);
        private DiarizationEventHandlerSafeHandle m_diarizationModuleEventHandler;
        private List<IDiarizationCallbackProcessor> m_handlers;
        private bool m_disposed;
        /// <summary>
        /// Kept in a field so the delegate stays reachable for as long as native code holds the
        /// function pointer made from it; a delegate referenced only during the creation call could
        /// be garbage collected.
        /// </summary>
        private NewDiarizationModuleResultAvailableDelegate m_newResultDelegate;

        [DllImport("ControlModule.dll", EntryPoint = "CreateDiarizationModuleEventHandler")]
        public static extern DiarizationEventHandlerSafeHandle CreateDiarizationModuleEventHandler(NewDiarizationModuleResultAvailableDelegate _hNewResultAvailable);

        [DllImport("ControlModule.dll", EntryPoint = "DeleteDiarizationModuleEventHandler")]
        public static extern void DeleteDiarizationModuleEventHandler(IntPtr _handle);

        public DiarizationModuleEventHandler()
        {
            m_newResultDelegate = new NewDiarizationModuleResultAvailableDelegate(NewDiarizationModuleResultAvailable);
            m_diarizationModuleEventHandler = CreateDiarizationModuleEventHandler(m_newResultDelegate);
            m_handlers = new List<IDiarizationCallbackProcessor>();
        }

        public void Dispose()
        {
            if (!m_disposed)
            {
                m_diarizationModuleEventHandler.Dispose();
                m_disposed = true;
            }
        }

        public DiarizationEventHandlerSafeHandle GetSafeHandle()
        {
            return m_diarizationModuleEventHandler;
        }

        public void AddHandler(IDiarizationCallbackProcessor _handler)
        {
            m_handlers.Add(_handler);
        }
        public void RemoveHandler(IDiarizationCallbackProcessor _handler)
        {
            m_handlers.Remove(_handler);
        }

        public void NewDiarizationModuleResultAvailable(DiarizationTypes.DiarizationModuleResult _result)
        {
            AudioServiceLogger.Instance.LogErrorMessage(String.Format("New diarization result received: {0}", _result), ServiceLogComponentsMask.Diarization);
            // Handlers run in registration order on the thread the native callback arrives on;
            // adding or removing a handler from inside HandleCallback changes the list during
            // enumeration and throws InvalidOperationException.
            foreach (var handler in m_handlers)
            {
                handler.HandleCallback(_result);
            }
        }
    }
}
