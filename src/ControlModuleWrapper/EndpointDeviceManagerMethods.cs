/*
 * Declares the ControlModule.dll exports for audio endpoint management, with device ids marshalled
 * as UTF-16 strings. GetEndpoints hands back a native array pointer and an element count through
 * out parameters. EndpointDeviceManagerWrapper treats any nonzero result as failure and frees the
 * array with Marshal.FreeCoTaskMem after copying it.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper
{
    public class EndpointDeviceManagerMethods
    {
        [DllImport("ControlModule.dll", EntryPoint = "EnumerateAudioDevices",
                   CharSet = CharSet.Unicode)]
        public static extern uint EnumerateAudioDevices();

        [DllImport("ControlModule.dll", EntryPoint = "GetEndpoints",
                   CharSet = CharSet.Unicode)]
        public static extern uint GetEndpoints(out IntPtr _endpointProxyList, out uint _endpointProxyCount);

        [DllImport("ControlModule.dll", EntryPoint = "AddEndpointDevice",
                   CharSet = CharSet.Unicode)]
        public static extern bool AddEndpointDevice(string _deviceId);

        [DllImport("ControlModule.dll", EntryPoint = "RemoveEndpointDevice",
                   CharSet = CharSet.Unicode)]
        public static extern void RemoveEndpointDevice(string _deviceId);
    }
}
