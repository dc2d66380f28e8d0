/*
 * Declares the native IntelWovSDK.dll entry points that the SDK wrapper calls through P/Invoke,
 * each returning an IntelWovSdkStatus or nothing. Calls tied to a session take the UInt32 id that
 * IWoVInitSession writes through its ref argument.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.IntelWovSdk
{
    public class IntelWovSdkImport
    {
        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVInitSession(ref UInt32 _sessionID);

        [DllImport("IntelWovSDK.dll")]
        public static extern void IWoVDestroySession(UInt32 _sessionID);

        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVInit(UInt32 _sessionID, MiteRia.DataTypes.IntelWovSdkComponent _component);

        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVReset(UInt32 _sessionID, MiteRia.DataTypes.IntelWovSdkComponent _component);

        /// <summary>
        /// The attribute setters take no session id, so they work outside any session; the IntPtr
        /// points at data the caller must marshal and keep alive for the call.
        /// </summary>
        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVSetAttribute(MiteRia.DataTypes.IntelWovSdkConfigAttribute _attributeID, IntPtr _value);

        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVSetBinAttribute(MiteRia.DataTypes.IntelWovSdkConfigBinAttribute _attributeID, IntPtr _blob);

        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVSetModel(UInt32 _sessionID, IntPtr _model);

        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVSetModelThreshold(UInt32 _sessionID, UInt32 _modelIndex, Single _threshold);

        /// <summary>
        /// The buffer size is passed by ref, so the native side reads the capacity and can write a
        /// size back.
        /// </summary>
        [DllImport("IntelWovSDK.dll")]
        public static extern MiteRia.DataTypes.IntelWovSdkStatus IWoVPrepareLpeData(UInt32 _sessionID, IntPtr _lpeBuffer, ref UInt32 _lpeBufferSize);
    }
}
