/*
 * Declares the native entry points in RpcServer.dll that hand managed callbacks for each detector
 * operation to the native RPC server, with one setter per delegate type in
 * RpcServerDetectorDelegates. The library is loaded on the first call to any of these methods, so
 * a missing DLL surfaces then as a DllNotFoundException, not when the class is loaded.
 */
using System.Runtime.InteropServices;

namespace MiteRia.Detector.RPC
{
    public class RpcServerDetectorImports
    {
        /// <summary>
        /// The runtime marshals the delegate as a native function pointer. The caller must keep the
        /// delegate object referenced for as long as native code may call it, because the pointer
        /// alone does not keep the delegate from being garbage collected.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetGetApiVersionDelegate(RpcServerDetectorDelegates.GetApiVersionDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetGetSupportedDetectorsDelegate(RpcServerDetectorDelegates.GetSupportedDetectorsDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetRegisterForDetectorNotificationsDelegate(RpcServerDetectorDelegates.RegisterForDetectorNotificationsDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetUnregisterForDetectorNotificationsDelegate(RpcServerDetectorDelegates.UnregisterForDetectorNotificationsDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetGetNotificationDataAsyncDelegate(RpcServerDetectorDelegates.GetNotificationDataAsyncDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetCancelGetNotificationDataAsyncDelegate(RpcServerDetectorDelegates.CancelGetNotificationDataAsyncDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetGetParameterDelegate(RpcServerDetectorDelegates.GetParameterDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetSetParameterDelegate(RpcServerDetectorDelegates.SetParameterDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetInstantiateDetectorDelegate(RpcServerDetectorDelegates.InstantiateDetectorDelegate _delegate);

        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        public static extern void SetDetDeinstantiateDetectorDelegate(RpcServerDetectorDelegates.DeinstantiateDetectorDelegate _delegate);

    }
}
