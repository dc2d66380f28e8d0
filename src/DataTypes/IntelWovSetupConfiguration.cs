/*
 * A COM-visible setup record with sequential layout and 1-byte packing. The declared order and
 * types of the fields set its native layout.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet=CharSet.Unicode)]
    [Guid("2D614423-71B9-4B46-94FF-D4B72FF1A61D")]
    [ComVisible(true)]
    public struct IntelWovSetupConfiguration
    {
        /// <summary>
        /// With no MarshalAs attribute, a bool field in a struct marshals as a 4-byte Win32 BOOL,
        /// not a single byte.
        /// </summary>
        public bool wovMasterEnable;
        public uint userKPDSensitivity;
        public uint userSVSensitivity;
        /// <summary>
        /// This path and the two paths below it marshal as BSTR pointers, not as inline characters.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string userModelsPath;
        public uint intelKPDSensitivity;
        [MarshalAs(UnmanagedType.BStr)]
        public string intelDataReservedObjPath;
        [MarshalAs(UnmanagedType.BStr)]
        public string intelDataBlobObjPath;
        public uint microphonePolicy;
        public bool useInitialStartupCmd;
        public uint maxDataBlobSize;
    }
}
