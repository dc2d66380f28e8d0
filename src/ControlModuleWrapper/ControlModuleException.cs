/*
 * Routes failures from calls into the native control module through one handler. Both
 * CatchDllException overloads run the given delegate. If it throws, they pass the exception to the
 * caller's handler or to DefaultExceptionHandler. That handler asks the native side for its last
 * message through GetEx and always throws a new Exception carrying that message, or the original
 * exception text when the message is empty.
 */
using MiteRia.DataTypes;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class ControlModuleException
    {
        [DllImport("ControlModule.dll", EntryPoint = "GetEx")]
        internal static extern void GetExceptionMessage([MarshalAs(UnmanagedType.LPStr)] out string _message);
        
        public static void CatchDllException(Action _action, Action<Exception> _exceptionHandler = null)
        {
            try
            {
                _action();
            }
            catch (Exception ex)
            {
                (_exceptionHandler ?? DefaultExceptionHandler)(ex);
            }
        }

        public static T CatchDllException<T>(Func<T> _function, Action<Exception> _exceptionHandler = null)
        {
            try
            {
                return _function();
            }
            catch (Exception ex)
            {
                (_exceptionHandler ?? DefaultExceptionHandler)(ex);
                // Runs only when a caller-supplied handler returns without throwing, because the
                // default handler always throws; the caller then gets default(T), for example null
                // for a handle type.
                return default(T);
            }
        }

        public static void DefaultExceptionHandler(Exception _ex)
        {
            string message = string.Empty;
            GetExceptionMessage(out message);

            throw new Exception(string.IsNullOrEmpty(message) ? _ex.ToString() : message);
        }
    }
}
