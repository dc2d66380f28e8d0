using System;
using System.Runtime.InteropServices;
using MiteRia.Logger;

namespace MiteRia.Dll
{
    /// <summary>
    /// Loads a library at run time by path (the ASR, diarization, SID and configuration libraries
    /// whose paths the registry gives) and binds its exports to delegates.
    /// </summary>
    public static class DllLoader
    {
        /// <summary>
        /// Returns the library handle, or IntPtr.Zero when it cannot be loaded.
        /// </summary>
        public static IntPtr LoadDll(string _dllPath, uint _flags)
        {
            IntPtr handle = LoadLibraryEx(_dllPath, IntPtr.Zero, _flags);
            if (handle == IntPtr.Zero)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Could not load {_dllPath}, error: {Marshal.GetLastWin32Error()}.");
            }
            return handle;
        }

        public static DllSafeHandle LoadDllSafe(string _dllPath, uint _flags)
        {
            return new DllSafeHandle(LoadDll(_dllPath, _flags));
        }

        /// <summary>
        /// Returns the export as a delegate of the given type, or null when the library lacks it.
        /// </summary>
        public static Delegate GetDelegate(IntPtr _dllHandle, Type _delegateType, string _functionName)
        {
            IntPtr function = GetProcAddress(_dllHandle, _functionName);
            if (function == IntPtr.Zero)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Function {_functionName} not found.");
                return null;
            }
            return Marshal.GetDelegateForFunctionPointer(function, _delegateType);
        }

        public static T GetDelegate<T>(IntPtr _dllHandle, string _functionName) where T : class
        {
            return GetDelegate(_dllHandle, typeof(T), _functionName) as T;
        }

        public static void FreeDll(IntPtr _dllHandle)
        {
            if (_dllHandle != IntPtr.Zero)
            {
                FreeLibrary(_dllHandle);
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibraryEx(string _fileName, IntPtr _file, uint _flags);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
        private static extern IntPtr GetProcAddress(IntPtr _module, string _procName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr _module);
    }

    /// <summary>
    /// A loaded library, freed when the handle is released.
    /// </summary>
    public class DllSafeHandle : SafeHandle
    {
        public DllSafeHandle(IntPtr _handle) : base(IntPtr.Zero, true)
        {
            SetHandle(_handle);
        }

        public override bool IsInvalid => handle == IntPtr.Zero;

        protected override bool ReleaseHandle()
        {
            DllLoader.FreeDll(handle);
            return true;
        }
    }
}
