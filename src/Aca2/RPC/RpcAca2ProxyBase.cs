/*
 * Bridges the native ACA2 RPC server and managed code. The constructor builds one delegate per
 * call, Init registers them with the server wrapper and Dispose unregisters them, so Init must
 * come after construction. Each callback logs entry and exit, copies native GUID arrays into
 * lists, calls its abstract Impl hook, and hands results back as CoTaskMem blocks with counts. A
 * subclass supplies only the Impl methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
using MiteRia.Logger;

namespace MiteRia.Aca2.RPC
{
    /// <summary>
    /// Managed side of the ACA2 RPC interface: each call is logged on entry and exit, its native
    /// arguments are converted, and it is handed to an abstract Impl method, so a subclass supplies
    /// only the behaviour.
    /// </summary>
    public abstract class RpcAca2ProxyBase : IRpcAca2Proxy
    {
        public RpcAca2ProxyBase(IRpcServerAca2Wrapper _rpcServerAca2Wrapper)
        {
            m_rpcServerAca2Wrapper = _rpcServerAca2Wrapper;
            // Each delegate is built once and held in a readonly field for the proxy's lifetime,
            // so the instances given to the native server are not garbage-collected while it may
            // still call them.
            m_getApiVersionDelegate = GetAca2ApiVersion;
            m_getCapabilitiesDelegate = GetAca2Capabilities;
            m_getDetectorToNameMapDelegate = GetAca2DetectorToNameMap;
            m_getNotificationAsyncDelegate = GetAca2NotificationAsync;
            m_cancelNotificationAsyncDelegate = CancelAca2NotificationAsync;
            m_startSoundDetectDelegate = StartAca2SoundDetect;
            m_stopSoundDetectDelegate = StopAca2SoundDetect;
            m_disconnectClientDelegate = DisconnectAca2Client;
        }

        public void Init()
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Initializing " + GetType().Name + ".", ServiceLogComponentsMask.Aca);
            // Registers the same instances that Dispose later replaces with null.
            m_rpcServerAca2Wrapper.SetGetAca2ApiVersionDelegate(m_getApiVersionDelegate);
            m_rpcServerAca2Wrapper.SetGetAca2CapabilitiesDelegate(m_getCapabilitiesDelegate);
            m_rpcServerAca2Wrapper.SetGetAca2DetectorToNameMapDelegate(m_getDetectorToNameMapDelegate);
            m_rpcServerAca2Wrapper.SetGetAca2NotificationAsyncDelegate(m_getNotificationAsyncDelegate);
            m_rpcServerAca2Wrapper.SetCancelAca2NotificationAsyncDelegate(m_cancelNotificationAsyncDelegate);
            m_rpcServerAca2Wrapper.SetStartAca2SoundDetectDelegate(m_startSoundDetectDelegate);
            m_rpcServerAca2Wrapper.SetStopAca2SoundDetectDelegate(m_stopSoundDetectDelegate);
            m_rpcServerAca2Wrapper.SetDisconnectAca2ClientDelegate(m_disconnectClientDelegate);
            AudioServiceLogger.Instance.LogVerboseMessage(GetType().Name + " initialized.", ServiceLogComponentsMask.Aca);
        }

        /// <summary>
        /// Passes null for every callback so the native layer drops its references.
        /// </summary>
        public void Dispose()
        {
            m_rpcServerAca2Wrapper.SetGetAca2ApiVersionDelegate(null);
            m_rpcServerAca2Wrapper.SetGetAca2CapabilitiesDelegate(null);
            m_rpcServerAca2Wrapper.SetGetAca2DetectorToNameMapDelegate(null);
            m_rpcServerAca2Wrapper.SetGetAca2NotificationAsyncDelegate(null);
            m_rpcServerAca2Wrapper.SetCancelAca2NotificationAsyncDelegate(null);
            m_rpcServerAca2Wrapper.SetStartAca2SoundDetectDelegate(null);
            m_rpcServerAca2Wrapper.SetStopAca2SoundDetectDelegate(null);
            m_rpcServerAca2Wrapper.SetDisconnectAca2ClientDelegate(null);
        }

        private CALRINO_ACAAPI_STATUS GetAca2ApiVersion(ref uint _major, ref uint _minor)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.Aca);
            // The hook cannot fail, so success is always reported.
            GetAca2ApiVersionImpl(ref _major, ref _minor);
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, major: {_major}, minor: {_minor}.", ServiceLogComponentsMask.Aca);
            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
        }

        private CALRINO_ACAAPI_STATUS GetAca2Capabilities(ref uint _sceneCount, ref IntPtr _sceneList, ref uint _eventCount, ref IntPtr _eventList)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.Aca);
            var scenes = new List<Guid>();
            var events = new List<Guid>();
            // The hook fills fresh empty lists; they are copied out whatever status it returns.
            var status = GetAca2CapabilitiesImpl(ref scenes, ref events);
            // An empty list yields a null pointer with count 0.
            _sceneList = ToCoTaskMem(scenes, out _sceneCount);
            _eventList = ToCoTaskMem(events, out _eventCount);
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: {status}, scenes: {string.Join(", ", scenes)}, events: {string.Join(", ", events)}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        private CALRINO_ACAAPI_STATUS GetAca2DetectorToNameMap(ref uint _sceneCount, ref IntPtr _sceneNames, ref uint _eventCount, ref IntPtr _eventNames)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.Aca);
            var scenes = new List<Aca2ConfigTypes.GuidToNameMapping>();
            var events = new List<Aca2ConfigTypes.GuidToNameMapping>();
            // Same pattern as capabilities, with GuidToNameMapping records in place of GUIDs.
            var status = GetAca2DetectorToMameMapImpl(ref scenes, ref events);
            _sceneNames = ToCoTaskMem(scenes, out _sceneCount);
            _eventNames = ToCoTaskMem(events, out _eventCount);
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: {status}, scenes: {string.Join("", scenes)}, events: {string.Join("", events)}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        /// <summary>
        /// Blocks until the client's next report or a cancel.
        /// </summary>
        private CALRINO_ACAAPI_STATUS GetAca2NotificationAsync(ulong _clientId, ref AcaDetectorReportsHeader _report, ref IntPtr _resultList)
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Entry.", ServiceLogComponentsMask.Aca);
            // Starts empty so the hook may leave it untouched. A null from the hook is treated as
            // empty below.
            var results = new AcaDetectorResult[0];
            var status = GetAca2NotificationAsyncImpl(_clientId, ref _report, ref results);
            // The count here is only logged; the pointer is all the native side receives for the
            // results.
            _resultList = ToCoTaskMem(results?.ToList() ?? new List<AcaDetectorResult>(), out uint count);
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Exit, status: {status}, report: {_report}, results: {count}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        private CALRINO_ACAAPI_STATUS CancelAca2NotificationAsync(ulong _clientId)
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Entry.", ServiceLogComponentsMask.Aca);
            // Presumably releases a waiting GetAca2NotificationAsync; the effect lies wholly in
            // the hook.
            var status = CancelAca2NotificationAsyncImpl(_clientId);
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Exit, status: {status}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        private CALRINO_ACAAPI_STATUS StartAca2SoundDetect(ulong _clientId, uint _sceneCount, IntPtr _sceneList, uint _eventCount, IntPtr _eventList)
        {
            // The native arrays are copied into managed lists before logging, so the hook never
            // touches native memory.
            var scenes = ToList(_sceneList, _sceneCount);
            var events = ToList(_eventList, _eventCount);
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Entry, scenes: {string.Join(", ", scenes)}, events: {string.Join(", ", events)}.", ServiceLogComponentsMask.Aca);
            var status = StartAca2SoundDetectImpl(_clientId, scenes, events);
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Exit, status: {status}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        private CALRINO_ACAAPI_STATUS StopAca2SoundDetect(ulong _clientId)
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Entry.", ServiceLogComponentsMask.Aca);
            var status = StopAca2SoundDetectImpl(_clientId);
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Exit, status: {status}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        private CALRINO_ACAAPI_STATUS DisconnectAca2Client(ulong _clientId)
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Entry.", ServiceLogComponentsMask.Aca);
            var status = DisconnectAca2ClientImpl(_clientId);
            AudioServiceLogger.Instance.LogVerboseMessage($"[{_clientId}] Exit, status: {status}.", ServiceLogComponentsMask.Aca);
            return status;
        }

        /// <summary>
        /// Native memory the RPC server frees (CoTaskMem) holding the items one after another;
        /// null when there are none.
        /// </summary>
        private static IntPtr ToCoTaskMem<T>(List<T> _items, out uint _count)
        {
            // The count is set before the empty check, so an empty list reports 0 alongside a null
            // pointer.
            _count = (uint)_items.Count;
            if (_items.Count == 0)
            {
                return IntPtr.Zero;
            }

            // Items are packed back to back at their marshalled size. For 3 GUIDs, 48 bytes are
            // allocated and the items are written at offsets 0, 16 and 32.
            int size = Marshal.SizeOf<T>();
            var memory = Marshal.AllocCoTaskMem(size * _items.Count);
            for (int i = 0; i < _items.Count; i++)
            {
                // fDeleteOld is false because the block is freshly allocated and holds nothing to
                // free.
                Marshal.StructureToPtr(_items[i], memory + i * size, false);
            }
            return memory;
        }

        private static List<Guid> ToList(IntPtr _array, uint _count)
        {
            var list = new List<Guid>();
            // A null pointer gives an empty list whatever the count. With count 2, GUIDs are read
            // at offsets 0 and 16.
            for (int i = 0; _array != IntPtr.Zero && i < _count; i++)
            {
                list.Add(Marshal.PtrToStructure<Guid>(_array + i * Marshal.SizeOf<Guid>()));
            }
            return list;
        }

        /// <summary>
        /// The behaviour hooks; the private callbacks above handle logging and all native
        /// conversion around them.
        /// </summary>
        protected abstract void GetAca2ApiVersionImpl(ref UInt32 _major, ref UInt32 _minor);
        protected abstract CALRINO_ACAAPI_STATUS GetAca2NotificationAsyncImpl(ulong _clientId, ref AcaDetectorReportsHeader _report, ref AcaDetectorResult[] _resultList);
        protected abstract CALRINO_ACAAPI_STATUS CancelAca2NotificationAsyncImpl(ulong _clientId);
        protected abstract CALRINO_ACAAPI_STATUS GetAca2CapabilitiesImpl(ref List<Guid> _acaSceneList, ref List<Guid> _acaEventList);
        protected abstract CALRINO_ACAAPI_STATUS GetAca2DetectorToMameMapImpl(ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableSceneList,
            ref List<Aca2ConfigTypes.GuidToNameMapping> _acaReadableEventList);
        protected abstract CALRINO_ACAAPI_STATUS StartAca2SoundDetectImpl(ulong _clientId, List<Guid> _acaSceneList, List<Guid> _acaEventList);
        protected abstract CALRINO_ACAAPI_STATUS StopAca2SoundDetectImpl(ulong _clientId);
        protected abstract CALRINO_ACAAPI_STATUS DisconnectAca2ClientImpl(ulong _clientId);

        /// <summary>
        /// Set once in the constructor; Init and Dispose both work through this wrapper.
        /// </summary>
        private readonly IRpcServerAca2Wrapper m_rpcServerAca2Wrapper;
        private readonly RpcServerAcaDelegates.GetAca2ApiVersionDelegate m_getApiVersionDelegate;
        private readonly RpcServerAcaDelegates.GetAca2CapabilitiesDelegate m_getCapabilitiesDelegate;
        private readonly RpcServerAcaDelegates.GetAca2DetectorToNameMapDelegate m_getDetectorToNameMapDelegate;
        private readonly RpcServerAcaDelegates.GetAca2NotificationAsyncDelegate m_getNotificationAsyncDelegate;
        private readonly RpcServerAcaDelegates.CancelAca2NotificationAsyncDelegate m_cancelNotificationAsyncDelegate;
        private readonly RpcServerAcaDelegates.StartAca2SoundDetectDelegate m_startSoundDetectDelegate;
        private readonly RpcServerAcaDelegates.StopAca2SoundDetectDelegate m_stopSoundDetectDelegate;
        private readonly RpcServerAcaDelegates.DisconnectAca2ClientDelegate m_disconnectClientDelegate;
    }
}
