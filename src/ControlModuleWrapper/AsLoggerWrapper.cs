namespace MiteRia.ControlModuleWrapper
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Wrapper around ControlModule.dll
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible",
        Justification = "Wrapper type")]
    static class AsLoggerWrapper
    {
        /// <summary>
        /// This function creates AsLogger instance and return a handle to it.
        /// </summary>
        /// <param name="_mask">Filter mask.</param>
        /// <returns>A safe handle to AsLogger instance.</returns>
        [DllImport("ControlModule.dll", EntryPoint = "CreateAsLogger")]
        public static extern AsLoggerSafeHandle CreateAsLogger(uint _mask);

        /// <summary>
        /// This function shall be called to decrement the use counter.
        /// The object will be deleted when there are no more references to it.
        /// </summary>
        /// <param name="_handle">The handle to manipulate the logger module.</param>
        [DllImport("ControlModule.dll", EntryPoint = "DeleteAsLogger")]
        public static extern void DeleteAsLogger(IntPtr _handle);
    }
}
