/*
 * Managed front end for the ControlModule endpoint functions. GetEndpoints copies the native array
 * of EndpointProxy records into a list, logs each one and frees the native buffer. The other
 * methods call straight through ControlModuleException.CatchDllException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.ControlModuleWrapper
{
    public class EndpointDeviceManagerWrapper : IEndpointDeviceManagerWrapper
    {
        public void EnumerateAudioDevices()
        {
            ControlModuleException.CatchDllException(() => EndpointDeviceManagerMethods.EnumerateAudioDevices());
        }

        public bool GetEndpoints(out List<EndpointProxy> _endpointProxyList)
        {
            _endpointProxyList = new List<EndpointProxy>();

            // Starts at Zero so the finally block frees memory only when the native call actually
            // set the pointer.
            IntPtr nativeEndpointsProxyPtr = IntPtr.Zero;
            try
            {
                uint result = EndpointDeviceManagerMethods.GetEndpoints(out nativeEndpointsProxyPtr, out uint outCount);

                // Any nonzero status counts as failure: the list stays empty, false is returned,
                // and the finally block still frees whatever pointer came back.
                if (result > 0)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"GetEndpoints call failed, result: {result}.",
                        ServiceLogComponentsMask.AudioService);
                    return false;
                }

                AudioServiceLogger.Instance.LogInfoMessage($"Endpoints count {outCount}",
                        ServiceLogComponentsMask.AudioService);

                IntPtr currentEndpointProxyPtr = nativeEndpointsProxyPtr;
                for (uint i = 0; i < outCount; i++)
                {
                    EndpointProxy endpoint = new EndpointProxy();
                    // Copies one native record into a fresh managed EndpointProxy, so the list
                    // does not reference native memory after it is freed.
                    Marshal.PtrToStructure(currentEndpointProxyPtr, endpoint);
                    _endpointProxyList.Add(endpoint);

                    AudioServiceLogger.Instance.LogInfoMessage(endpoint.FriendlyName ?? "",
                        ServiceLogComponentsMask.AudioService);

                    // Records are packed at Marshal.SizeOf intervals: with a size of 40 bytes,
                    // record 2 starts at base + 80.
                    currentEndpointProxyPtr = IntPtr.Add(currentEndpointProxyPtr, Marshal.SizeOf(endpoint));
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Exception during GetEndpoints call. Internal msg: {e}.",
                        ServiceLogComponentsMask.AudioService);
                // On an exception the out list may already hold the records copied before the
                // failure.
                return false;
            }
            finally
            {
                // Released with the COM task allocator, which has to match how ControlModule
                // allocated the array.
                if (nativeEndpointsProxyPtr != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(nativeEndpointsProxyPtr);
            }
            return true;
        }

        public bool AddDevice(string _deviceId) => 
            ControlModuleException.CatchDllException<bool>(() => EndpointDeviceManagerMethods.AddEndpointDevice(_deviceId));

        public void RemoveDevice(string _deviceId) => 
            ControlModuleException.CatchDllException(() => EndpointDeviceManagerMethods.RemoveEndpointDevice(_deviceId));
    }
}
