/*
 * Wraps a native diarization event handler by giving the ControlModuleSafeHandle base a label and
 * DiarizationModuleEventHandler.DeleteDiarizationModuleEventHandler as its release routine.
 */
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using MiteRia.DataTypes;
using MiteRia.Diarization;
using MiteRia.Logger;

namespace MiteRia.ControlModuleWrapper
{
    public class DiarizationEventHandlerSafeHandle : ControlModuleSafeHandle
    {
        public DiarizationEventHandlerSafeHandle() : base("Diarization Event Handler", DiarizationModuleEventHandler.DeleteDiarizationModuleEventHandler)
        {
        }
    }
}
