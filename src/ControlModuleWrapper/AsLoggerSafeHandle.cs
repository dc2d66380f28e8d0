/*
 * Wraps a native IAS logger handle by giving the ControlModuleSafeHandle base a label and
 * AsLoggerWrapper.DeleteAsLogger as its release routine.
 */
using System.Runtime.ConstrainedExecution;
using Microsoft.Win32.SafeHandles;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.ControlModuleWrapper
{
    public class AsLoggerSafeHandle : ControlModuleSafeHandle
    {
        public AsLoggerSafeHandle() : base("IAS logger", AsLoggerWrapper.DeleteAsLogger)
        {
        }
    }
}
