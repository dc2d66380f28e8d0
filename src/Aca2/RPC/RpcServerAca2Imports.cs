/*
 * Declares P/Invoke entry points in RpcServer.dll that each pass one managed callback to the
 * native side. There is one setter for each ACA2 operation: API version, capabilities,
 * detector-to-name map, starting and cancelling async notifications, starting and stopping sound
 * detection, and disconnecting a client.
 */
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

using System.Runtime.CompilerServices;
using static MiteRia.Aca2.RPC.RpcServerAcaDelegates;

namespace MiteRia.Aca2.RPC
{
    public class RpcServerAca2Imports
    {
        /// <summary>
        /// The marshaled function pointer does not keep the delegate alive. If native code keeps
        /// the pointer for later calls, the caller must hold its own reference to the delegate for
        /// as long as the native side may call it.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetGetAca2ApiVersionDelegate(GetAca2ApiVersionDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetGetAca2CapabilitiesDelegate(GetAca2CapabilitiesDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetGetAca2DetectorToNameMapDelegate(GetAca2DetectorToNameMapDelegate _delegate);

        /// <summary>
        /// The async notification callback and its cancel counterpart are registered separately.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetGetAca2NotificationAsyncDelegate(GetAca2NotificationAsyncDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetCancelAca2NotificationAsyncDelegate(CancelAca2NotificationAsyncDelegate _delegate);
        
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetStartAca2SoundDetectDelegate(StartAca2SoundDetectDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetStopAca2SoundDetectDelegate(StopAca2SoundDetectDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDisconnectAca2ClientDelegate(DisconnectAca2ClientDelegate _delegate);
    }
}
