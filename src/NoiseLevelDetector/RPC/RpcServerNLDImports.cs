using System.Linq;
using System.Runtime.InteropServices;

namespace MiteRia.NoiseLevelDetector.RPC
{
	// This class contains static extern functions which correspond to native RpcServer functions to be exposed to the MiteRia.
	// We do NOT use VSMidl to do this because the functions are implemented in native C++ code and are required to marshal memory.
	public class RpcServerNLDImports
	{
        #region RpcManagedProxy

        //////////////////////////////////////////////////////////////////////////////
        // Audio Server
        //

        ////////////////////////////////////////////////////////////////////
        //
        // NLD functions...

        /// <summary>
        /// 
        /// Set the delegate to GetApiVersion function.
        /// Must be called before usage.
        /// Input: _delegate - reference to GetApiVersionDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetNLDGetApiVersionDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetNLDGetApiVersionDelegate(RpcServerNLDDelegates.GetApiVersionDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to GetNLDNotificationAsync function.
        /// Must be called before usage.
        /// Input: _delegate - reference to GetNLDNotificationAsyncDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetGetNLDNotificationAsyncDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetGetNLDNotificationAsyncDelegate(RpcServerNLDDelegates.GetNLDNotificationAsyncDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to CancelGetNLDNotificationAsync function.
        /// Must be called before usage.
        /// Input: _delegate - reference to CancelGetNLDNotificationAsyncDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetCancelGetNLDNotificationAsyncDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetCancelGetNLDNotificationAsyncDelegate(RpcServerNLDDelegates.CancelGetNLDNotificationAsyncDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to RegisterNLDThresholds function.
        /// Must be called before usage.
        /// Input: _delegate - reference to RegisterNLDThresholdsDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetRegisterNLDThresholdsDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetRegisterNLDThresholdsDelegate(RpcServerNLDDelegates.RegisterNLDThresholdsDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to UnregisterNLDThresholds function.
        /// Must be called before usage.
        /// Input: _delegate - reference to UnregisterNLDThresholdsDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetUnregisterNLDThresholdsDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetUnregisterNLDThresholdsDelegate(RpcServerNLDDelegates.UnregisterNLDThresholdsDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to GetRegisteredNLDThresholds function.
        /// Must be called before usage.
        /// Input: _delegate - reference to GetRegisteredNLDThresholdsDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetGetRegisteredNLDThresholdsDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetGetRegisteredNLDThresholdsDelegate(RpcServerNLDDelegates.GetRegisteredNLDThresholdsDelegate _delegate);


        /// <summary>
        /// 
        /// Set the delegate to DisconnectNLDClient function.
        /// Must be called before usage.
        /// Input: _delegate - reference to DisconnectNLDClientDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetDisconnectNLDClientDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetDisconnectNLDClientDelegate(RpcServerNLDDelegates.DisconnectNLDClientDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to RegisterForPeriodicReports function.
        /// Must be called before usage.
        /// Input: _delegate - reference to RegisterForPeriodicReportsDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetRegisterForPeriodicReportsDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetRegisterForPeriodicReportsDelegate(RpcServerNLDDelegates.RegisterForPeriodicReportsDelegate _delegate);

        /// <summary>
        /// 
        /// Set the delegate to UnregisterPeriodicReports function.
        /// Must be called before usage.
        /// Input: _delegate - reference to UnregisterPeriodicReportsDelegate function to be called from RpcServer layer.
        /// 
        /// </summary>
        [DllImport("RpcServer.dll", EntryPoint = "SetUnregisterPeriodicReportsDelegate", CharSet = CharSet.Unicode)]
        public static extern void SetUnregisterPeriodicReportsDelegate(RpcServerNLDDelegates.UnregisterPeriodicReportsDelegate _delegate);

        #endregion RpcManagedProxy
    }
}
