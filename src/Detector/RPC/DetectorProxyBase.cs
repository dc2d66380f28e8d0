/*
 * Connects the detector RPC server to managed implementations. The constructor wraps each abstract
 * operation in a delegate. InitializeDelegates hands all ten delegates to the server wrapper, and
 * UninitializeDelegates, also reached through Dispose, replaces them with null. Subclasses supply
 * the behaviour by overriding the abstract methods. The two operations that return arrays use
 * lambdas: the subclass fills a managed array, which is then copied into CoTaskMem memory and
 * returned through the pointer argument.
 */
using MiteRia.Logger;
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Detector.RPC
{
  /// <summary>
  /// Derived classes implement the ten detector operations plus Init, while this base handles only
  /// registration with the wrapper and the marshalling of array results.
  /// </summary>
  public abstract class DetectorProxyBase : IRpcDetectorProxy, IDisposable
  {
    /// <summary>
    /// Each delegate is created once in the constructor and kept in a field, so the same instances
    /// stay reachable for the object's lifetime while the wrapper holds them.
    /// </summary>
    protected RpcServerDetectorDelegates.GetApiVersionDelegate m_getApiVersionDelegate;
    protected RpcServerDetectorDelegates.GetSupportedDetectorsDelegate m_getSupportedDetectorsDelegate;
    protected RpcServerDetectorDelegates.RegisterForDetectorNotificationsDelegate m_registerForDetectorNotificationsDelegate;
    protected RpcServerDetectorDelegates.UnregisterForDetectorNotificationsDelegate m_unregisterForDetectorNotificationsDelegate;
    protected RpcServerDetectorDelegates.GetNotificationDataAsyncDelegate m_getNotificationDataAsyncDelegate;
    protected RpcServerDetectorDelegates.CancelGetNotificationDataAsyncDelegate m_cancelGetNotificationDataAsyncDelegate;
    protected RpcServerDetectorDelegates.GetParameterDelegate m_getParameterDelegate;
    protected RpcServerDetectorDelegates.SetParameterDelegate m_setParameterDelegate;
    protected RpcServerDetectorDelegates.InstantiateDetectorDelegate m_instantiateDetectorDelegate;
    protected RpcServerDetectorDelegates.DeinstantiateDetectorDelegate m_deinstantiateDetectorDelegate;
    /// <summary>
    /// Target of every SetDet...Delegate call and assigned only in the constructor, so it must be
    /// non-null before InitializeDelegates or UninitializeDelegates runs.
    /// </summary>
    protected IRpcServerDetectorWrapper m_rpcServerDetectorWrapper;

    public DetectorProxyBase(IRpcServerDetectorWrapper _rpcServerDetectorWrapper)
    {
      m_rpcServerDetectorWrapper = _rpcServerDetectorWrapper;

      m_getApiVersionDelegate = new RpcServerDetectorDelegates.GetApiVersionDelegate(GetApiVersion);
      // Adapts the pointer-based signature: the override fills a managed Guid array and sets the
      // count, then the array is copied to native memory. With three detectors the buffer is 3 ×
      // 16 = 48 bytes, and with none, _array becomes IntPtr.Zero.
      m_getSupportedDetectorsDelegate = new RpcServerDetectorDelegates.GetSupportedDetectorsDelegate((ref uint _count, ref IntPtr _array) =>
      {
        // Starts empty so an override that returns without assigning still yields IntPtr.Zero
        // instead of a pointer to stale data.
        Guid[] detectors = new Guid[0];
        // _count passes straight through, so its value comes from the override and is never
        // checked against the array length.
        var status = GetSupportedDetectors(ref _count, ref detectors);
        _array = ToCoTaskMem(detectors);
        return status;
      });
      m_registerForDetectorNotificationsDelegate = new RpcServerDetectorDelegates.RegisterForDetectorNotificationsDelegate(RegisterForDetectorNotifications);
      m_unregisterForDetectorNotificationsDelegate = new RpcServerDetectorDelegates.UnregisterForDetectorNotificationsDelegate(UnregisterForDetectorNotifications);
      m_getNotificationDataAsyncDelegate = new RpcServerDetectorDelegates.GetNotificationDataAsyncDelegate(GetNotificationDataAsync);
      m_cancelGetNotificationDataAsyncDelegate = new RpcServerDetectorDelegates.CancelGetNotificationDataAsyncDelegate(CancelGetNotificationDataAsync);
      // Same pattern for parameter values: the override fills a byte array and _paramSize, and the
      // bytes are copied to CoTaskMem, giving a buffer of exactly value.Length bytes.
      m_getParameterDelegate = new RpcServerDetectorDelegates.GetParameterDelegate((Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, ref uint _paramSize, ref IntPtr _paramValue) =>
      {
        byte[] value = new byte[0];
        var status = GetParameter(_detectorId, _targetModuleType, _paramId, ref _paramSize, ref value);
        _paramValue = ToCoTaskMem(value);
        return status;
      });
      // SetParameter keeps the raw pointer and size, so the override reads the caller's buffer
      // directly and no copy is made here.
      m_setParameterDelegate = new RpcServerDetectorDelegates.SetParameterDelegate(SetParameter);
      m_instantiateDetectorDelegate = new RpcServerDetectorDelegates.InstantiateDetectorDelegate(InstantiateDetector);
      m_deinstantiateDetectorDelegate = new RpcServerDetectorDelegates.DeinstantiateDetectorDelegate(DeinstantiateDetector);
    }

    /// <summary>
    /// Registers each of the ten stored delegates with the wrapper, with a verbose log entry before
    /// and after, and must run after construction has filled the fields.
    /// </summary>
    public void InitializeDelegates()
    {
      AudioServiceLogger.Instance.LogVerboseMessage("Initializing " + this.GetType().Name + ".", ServiceLogComponentsMask.AudioService, "AudioServiceCore\\Detector\\RPC\\DetectorProxyBase.cs", nameof(InitializeDelegates), 59);

      m_rpcServerDetectorWrapper.SetDetGetApiVersionDelegate(m_getApiVersionDelegate);
      m_rpcServerDetectorWrapper.SetDetGetSupportedDetectorsDelegate(m_getSupportedDetectorsDelegate);
      m_rpcServerDetectorWrapper.SetDetRegisterForDetectorNotificationsDelegate(m_registerForDetectorNotificationsDelegate);
      m_rpcServerDetectorWrapper.SetDetUnregisterForDetectorNotificationsDelegate(m_unregisterForDetectorNotificationsDelegate);
      m_rpcServerDetectorWrapper.SetDetGetNotificationDataAsyncDelegate(m_getNotificationDataAsyncDelegate);
      m_rpcServerDetectorWrapper.SetDetCancelGetNotificationDataAsyncDelegate(m_cancelGetNotificationDataAsyncDelegate);
      m_rpcServerDetectorWrapper.SetDetGetParameterDelegate(m_getParameterDelegate);
      m_rpcServerDetectorWrapper.SetDetSetParameterDelegate(m_setParameterDelegate);
      m_rpcServerDetectorWrapper.SetDetInstantiateDetectorDelegate(m_instantiateDetectorDelegate);
      m_rpcServerDetectorWrapper.SetDetDeinstantiateDetectorDelegate(m_deinstantiateDetectorDelegate);

      AudioServiceLogger.Instance.LogVerboseMessage(this.GetType().Name + " initialized.", ServiceLogComponentsMask.AudioService, "AudioServiceCore\\Detector\\RPC\\DetectorProxyBase.cs", nameof(InitializeDelegates), 72);
    }

    /// <summary>
    /// Clears each registration by passing null, in the same order as InitializeDelegates. The
    /// delegate fields are left intact, so InitializeDelegates can register them again.
    /// </summary>
    public void UninitializeDelegates()
    {
      m_rpcServerDetectorWrapper.SetDetGetApiVersionDelegate(null);
      m_rpcServerDetectorWrapper.SetDetGetSupportedDetectorsDelegate(null);
      m_rpcServerDetectorWrapper.SetDetRegisterForDetectorNotificationsDelegate(null);
      m_rpcServerDetectorWrapper.SetDetUnregisterForDetectorNotificationsDelegate(null);
      m_rpcServerDetectorWrapper.SetDetGetNotificationDataAsyncDelegate(null);
      m_rpcServerDetectorWrapper.SetDetCancelGetNotificationDataAsyncDelegate(null);
      m_rpcServerDetectorWrapper.SetDetGetParameterDelegate(null);
      m_rpcServerDetectorWrapper.SetDetSetParameterDelegate(null);
      m_rpcServerDetectorWrapper.SetDetInstantiateDetectorDelegate(null);
      m_rpcServerDetectorWrapper.SetDetDeinstantiateDetectorDelegate(null);
    }

    public abstract void Init();
    public abstract CALRINO_DETECTORAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor);
    public abstract CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref uint _detectorsCount, ref Guid[] _supportedDetectorsArray);
    public abstract CALRINO_DETECTORAPI_STATUS RegisterForDetectorNotifications(Guid _appId, Guid _detectorId);
    public abstract CALRINO_DETECTORAPI_STATUS UnregisterForDetectorNotifications(Guid _appId, Guid _detectorId);
    public abstract CALRINO_DETECTORAPI_STATUS GetNotificationDataAsync(Guid _appId, ref Guid _detectorId, ref Calrino_Detector_Engine_Status _detectorEngineStatus);
    public abstract CALRINO_DETECTORAPI_STATUS CancelGetNotificationDataAsync(Guid _appId);
    public abstract CALRINO_DETECTORAPI_STATUS InstantiateDetector(Guid _appId, Guid _detectorId);
    public abstract CALRINO_DETECTORAPI_STATUS DeinstantiateDetector(Guid _appId, Guid _detectorId);
    public abstract CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, ref uint _paramSize, ref byte[] _paramValue);
    public abstract CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, DetectorModuleType _targetModuleType, uint _paramId, uint _paramSize, IntPtr _paramValue);

    /// <summary>
    /// Copies a blittable array into native memory that the RPC server frees; null when empty.
    /// </summary>
    private static IntPtr ToCoTaskMem<T>(T[] _array) where T : struct
    {
      // Both null and empty arrays map to IntPtr.Zero, so in that case there is no allocation to
      // release.
      if (_array == null || _array.Length == 0)
      {
        return IntPtr.Zero;
      }

      // Buffer size is element size times count, for example 16 bytes per Guid or 1 per byte.
      var bytes = new byte[Marshal.SizeOf(typeof(T)) * _array.Length];
      // Pinning stops the garbage collector from moving the array while its address is read, and
      // the handle is freed in finally even if the copy throws.
      var pinned = GCHandle.Alloc(_array, GCHandleType.Pinned);
      try
      {
        Marshal.Copy(pinned.AddrOfPinnedObject(), bytes, 0, bytes.Length);
      }
      finally
      {
        pinned.Free();
      }
      // The staged bytes go into a fresh CoTaskMem block, and this method keeps no reference to it
      // and never frees it.
      var memory = Marshal.AllocCoTaskMem(bytes.Length);
      Marshal.Copy(bytes, 0, memory, bytes.Length);
      return memory;
    }

    /// <summary>
    /// Disposal only unregisters the delegates and does not dispose the wrapper.
    /// </summary>
    public void Dispose()
    {
      UninitializeDelegates();
    }
  }
}
