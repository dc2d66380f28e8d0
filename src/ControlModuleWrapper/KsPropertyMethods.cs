/*
 * Declares the ControlModule.dll KsProperty export: raw pointers to a KS interface, a property
 * descriptor and a data buffer, sizes in bytes, and the byte count returned by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.ControlModuleWrapper
{
    public class KsPropertyMethods
    {
        [DllImport("ControlModule.dll", EntryPoint = "KsProperty")]
        public static extern UInt32 KsProperty(
            IntPtr _ksInterface,
            IntPtr _ksProperty,
            UInt32 _propertySize,
            IntPtr _propertyData,
            UInt32 _propertyDataSize,
            ref UInt32 _bytesReturned
        );
    }
}
