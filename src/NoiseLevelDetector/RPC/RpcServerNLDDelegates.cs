using System;
using System.Linq;

namespace MiteRia.NoiseLevelDetector.RPC
{
	/// <summary>
	/// Signatures here must stay in step with the native RPC server, since a mismatch breaks the
	/// marshalling of every call.
	/// </summary>
	public class RpcServerNLDDelegates
	{
		// Delegates are to be used as callback from RPC server layer
		// They serve the purpose of exposing functions in Managed space as callback to be called from RPC (unmanaged) layer.
		//
		// They must follow the AudioServer's function specifications found in Server\AudioService\CALRINO_AudioServerApi.h header file.
		//

		// NLD delegates
		public delegate CALRINO_NLDAPI_STATUS GetApiVersionDelegate(ref uint _major, ref uint _minor);
		/// <summary>
		/// The report is passed by ref so the managed handler can fill it in for the native caller.
		/// </summary>
		public delegate CALRINO_NLDAPI_STATUS GetNLDNotificationAsyncDelegate(ulong _clientKey, ref NLDClientReport _report);
		public delegate CALRINO_NLDAPI_STATUS CancelGetNLDNotificationAsyncDelegate(ulong _clientKey);
		/// <summary>
		/// The two pointers are raw native buffers; the delegate does no marshalling of their
		/// contents.
		/// </summary>
		public delegate CALRINO_NLDAPI_STATUS RegisterNLDThresholdsDelegate(UInt64 _clientKey, IntPtr _nldThresholds, IntPtr _results);
		public delegate CALRINO_NLDAPI_STATUS UnregisterNLDThresholdsDelegate(UInt64 _clientKey, IntPtr _nldThresholds, IntPtr _results);
		public delegate CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholdsDelegate(IntPtr _nldThresholds);
		public delegate CALRINO_NLDAPI_STATUS DisconnectNLDClientDelegate(ulong _clientKey);
		public delegate CALRINO_NLDAPI_STATUS RegisterForPeriodicReportsDelegate(UInt64 _clientKey);
		public delegate CALRINO_NLDAPI_STATUS UnregisterPeriodicReportsDelegate(UInt64 _clientKey);
	}
}
