/*
 * Supplies the safe handle type that diarization pipeline init takes, receives new module results,
 * and lets result processors be added or removed.
 */
namespace MiteRia.Diarization
{
    using System;
    using MiteRia.ControlModuleWrapper;

    public interface IDiarizationModuleEventHandler : IDisposable
    {
        DiarizationEventHandlerSafeHandle GetSafeHandle();
        void NewDiarizationModuleResultAvailable(DiarizationTypes.DiarizationModuleResult _result);
        void AddHandler(IDiarizationCallbackProcessor _handler);
        void RemoveHandler(IDiarizationCallbackProcessor _handler);
    }
}
