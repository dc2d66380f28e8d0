/*
 * Bridges native RPC callbacks to managed NLD handlers. The constructor wraps each public entry
 * point in one of the delegate types, Init hands those delegates to the server wrapper so native
 * code can call them, and Dispose hands null for every slot. Each public entry point logs an entry
 * line, forwards its arguments unchanged to a matching abstract Impl method supplied by a
 * subclass, logs the returned status and returns it. The expected call order is construct, then
 * Init, then Dispose, and the wrapper reference and the nine delegate fields are the state shared
 * across these steps.
 */
using System;
using MiteRia.Logger;

namespace MiteRia.NoiseLevelDetector.RPC
{
    /// <summary>
    /// Subclasses supply only the nine Impl methods, while logging, delegate creation and
    /// registration stay here, so a derived class such as the dummy proxy inherits the whole
    /// registration path.
    /// </summary>
    public abstract class RpcNLDProxyBase : IRpcNLDProxy, IDisposable
    {

        #region Constructor

        /// <summary>
        /// Each delegate is built over this instance's public wrapper method rather than its Impl
        /// method, so every native call passes through the logging in those wrappers. Nothing is
        /// registered here, so native code cannot reach the object through these delegates until
        /// Init runs, by which time the derived constructor has finished. The wrapper is stored
        /// without a null check, so a null argument only fails at the first call in Init or
        /// Dispose.
        /// </summary>
        public RpcNLDProxyBase(IRpcServerNLDWrapper _rpcServerNLDWrapper)
        {
            // Initialize Server Export Delegates
            m_rpcServerNLDWrapper = _rpcServerNLDWrapper;
            
            // set getapiversion delegate
            m_getApiVersionDelegate = new RpcServerNLDDelegates.GetApiVersionDelegate(GetApiVersion);

            // set getnldnotification async delegate
            m_getNLDNotificationAsyncDelegate = new RpcServerNLDDelegates.GetNLDNotificationAsyncDelegate(GetNLDNotificationAsync);

            // set cancelgetnldnotification async delegate
            m_cancelGetNLDNotificationAsyncDelegate = new RpcServerNLDDelegates.CancelGetNLDNotificationAsyncDelegate(CancelGetNLDNotificationAsync);

            // set registernldthresholds delegate
            m_registerNLDThresholdsDelegate = new RpcServerNLDDelegates.RegisterNLDThresholdsDelegate(RegisterNLDThresholds);

            // set unregisternldthresholds delegate
            m_unregisterNLDThresholdsDelegate = new RpcServerNLDDelegates.UnregisterNLDThresholdsDelegate(UnregisterNLDThresholds);

            // set getregisterednldthresholds delegate
            m_getRegisteredNLDThresholdsDelegate = new RpcServerNLDDelegates.GetRegisteredNLDThresholdsDelegate(GetRegisteredNLDThresholds);

            // set Disconnect delegate
            m_disconnectNLDClientDelegate = new RpcServerNLDDelegates.DisconnectNLDClientDelegate(DisconnectNLDClient);

            // set RegisterForPeriodicReports delegate
            m_registerForPeriodicReportsDelegate = new RpcServerNLDDelegates.RegisterForPeriodicReportsDelegate(RegisterForPeriodicReports);

            // set UnregisterPeriodicReports delegate
            m_unregisterPeriodicReportsDelegate = new RpcServerNLDDelegates.UnregisterPeriodicReportsDelegate(UnregisterPeriodicReports);
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Passes every stored delegate to the wrapper, which forwards it to the native side as a
        /// callback. The delegates live in fields of this object so they stay reachable while
        /// native code holds the marshaled function pointers, because a function pointer made from
        /// a collected delegate is no longer valid. Calling Init again re-registers the same
        /// delegate instances.
        /// </summary>
        public void Init()
        {
            // GetType().Name logs the concrete subclass, e.g. "Initializing
            // NLDProxyDummyImplementation." for the dummy proxy.
            AudioServiceLogger.Instance.LogVerboseMessage("Initializing " + this.GetType().Name + ".", ServiceLogComponentsMask.AudioService);

            // Register delegates for RPC calls

            // SetNLDGetApiVersionDelegate
            m_rpcServerNLDWrapper.SetNLDGetApiVersionDelegate(m_getApiVersionDelegate);

            // SetGetNLDNotificationAsyncDelegate
            m_rpcServerNLDWrapper.SetGetNLDNotificationAsyncDelegate(m_getNLDNotificationAsyncDelegate);

            // SetCancelGetNLDNotificationAsyncDelegate
            m_rpcServerNLDWrapper.SetCancelGetNLDNotificationAsyncDelegate(m_cancelGetNLDNotificationAsyncDelegate);

            // SetRegisterNLDThresholdsDelegate
            m_rpcServerNLDWrapper.SetRegisterNLDThresholdsDelegate(m_registerNLDThresholdsDelegate);

            // SetUnregisterNLDThresholdsDelegate
            m_rpcServerNLDWrapper.SetUnregisterNLDThresholdsDelegate(m_unregisterNLDThresholdsDelegate);

            // SetGetRegisteredNLDThresholdsDelegate
            m_rpcServerNLDWrapper.SetGetRegisteredNLDThresholdsDelegate(m_getRegisteredNLDThresholdsDelegate);

            // SetDisconnectNLDClientDelegate
            m_rpcServerNLDWrapper.SetDisconnectNLDClientDelegate(m_disconnectNLDClientDelegate);

            // SetRegisterForPeriodicReportsDelegate
            m_rpcServerNLDWrapper.SetRegisterForPeriodicReportsDelegate(m_registerForPeriodicReportsDelegate);

            // SetUnregisterPeriodicReportsDelegate
            m_rpcServerNLDWrapper.SetUnregisterPeriodicReportsDelegate(m_unregisterPeriodicReportsDelegate);

            // Written only after all nine setters return; if a setter throws, this line is skipped
            // and the later delegates stay unregistered.
            AudioServiceLogger.Instance.LogVerboseMessage(this.GetType().Name + " initialized.", ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Replaces every native callback with null so native code stops calling into this object,
        /// after which the delegates no longer need to stay reachable. There is no registered flag,
        /// so calling Dispose twice, or before Init, simply passes null again. The wrapper itself
        /// is not disposed.
        /// </summary>
        public void Dispose()
        {
            // Unregister delegates for RPC calls

            // SetNLDGetApiVersionDelegate
            m_rpcServerNLDWrapper.SetNLDGetApiVersionDelegate(null);

            // SetGetNLDNotificationAsyncDelegate
            m_rpcServerNLDWrapper.SetGetNLDNotificationAsyncDelegate(null);

            // SetCancelGetNLDNotificationAsyncDelegate
            m_rpcServerNLDWrapper.SetCancelGetNLDNotificationAsyncDelegate(null);

            // SetRegisterNLDThresholdsDelegate
            m_rpcServerNLDWrapper.SetRegisterNLDThresholdsDelegate(null);

            // SetUnregisterNLDThresholdsDelegate
            m_rpcServerNLDWrapper.SetUnregisterNLDThresholdsDelegate(null);

            // SetGetRegisteredNLDThresholdsDelegate
            m_rpcServerNLDWrapper.SetGetRegisteredNLDThresholdsDelegate(null);

            // SetDisconnectNLDClientDelegate
            m_rpcServerNLDWrapper.SetDisconnectNLDClientDelegate(null);

            // SetRegisterForPeriodicReportsDelegate
            m_rpcServerNLDWrapper.SetRegisterForPeriodicReportsDelegate(null);

            // SetUnregisterPeriodicReportsDelegate
            m_rpcServerNLDWrapper.SetUnregisterPeriodicReportsDelegate(null);
        }

        #endregion Public Methods

        #region Public Methods - Interface members

        /// <summary>
        /// The ref arguments go straight to the Impl, so whatever it writes is what the native
        /// caller receives and what the exit log shows; with the dummy proxy that is the
        /// generic-failure status with Major 0 and Minor 0. None of these wrappers has a try/catch,
        /// so an exception from an Impl skips the exit log and leaves the method.
        /// </summary>
        public CALRINO_NLDAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = GetApiVersionImpl(ref _major, ref _minor);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: {status}, Major: {_major}, Minor: {_minor}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// The report reference is forwarded so the Impl fills the caller's copy directly; unlike
        /// GetApiVersion, the exit log shows only the status, not the report.
        /// </summary>
        public CALRINO_NLDAPI_STATUS GetNLDNotificationAsync(ulong _clientKey, ref NLDClientReport _report)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = GetNLDNotificationAsyncImpl(_clientKey, ref _report);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// Forwards the client key unchanged; any checking of the key is left to the Impl.
        /// </summary>
        public CALRINO_NLDAPI_STATUS CancelGetNLDNotificationAsync(ulong _clientKey)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = CancelGetNLDNotificationAsyncImpl(_clientKey);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// Both IntPtr arguments are raw native addresses passed through unread and unchecked
        /// against IntPtr.Zero; the layout of the thresholds and results memory is settled between
        /// the Impl and the native caller, not by this class.
        /// </summary>
        public CALRINO_NLDAPI_STATUS RegisterNLDThresholds(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = RegisterNLDThresholdsImpl(_clientKey, _nldThresholds, _results);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// Mirrors RegisterNLDThresholds, handing both native pointers to
        /// UnregisterNLDThresholdsImpl unchanged.
        /// </summary>
        public CALRINO_NLDAPI_STATUS UnregisterNLDThresholds(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = UnregisterNLDThresholdsImpl(_clientKey, _nldThresholds, _results);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// Takes no client key, only one native pointer, so the Impl can report through that memory
        /// and the returned status alone.
        /// </summary>
        public CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholds(IntPtr _nldThresholds)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = GetRegisteredNLDThresholdsImpl(_nldThresholds);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// UInt64 is the same type as ulong, so this signature matches
        /// DisconnectNLDClientDelegate's ulong parameter.
        /// </summary>
        public CALRINO_NLDAPI_STATUS DisconnectNLDClient(UInt64 _clientKey)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = DisconnectNLDClientImpl(_clientKey);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        /// <summary>
        /// Periodic-report registration and removal take only the client key and return the Impl
        /// status as is.
        /// </summary>
        public CALRINO_NLDAPI_STATUS RegisterForPeriodicReports(UInt64 _clientKey)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = RegisterForPeriodicReportsImpl(_clientKey);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        public CALRINO_NLDAPI_STATUS UnregisterPeriodicReports(UInt64 _clientKey)
        {
            // Log input parameters
            AudioServiceLogger.Instance.LogVerboseMessage("Entry.", ServiceLogComponentsMask.AudioService);

            // Delegate implementation of function
            CALRINO_NLDAPI_STATUS status = UnregisterPeriodicReportsImpl(_clientKey);

            // Log function status and return parameters
            AudioServiceLogger.Instance.LogVerboseMessage($"Exit, status: { status}.", ServiceLogComponentsMask.AudioService);

            // Finally, return status
            return status;
        }

        #endregion Public Methods - Interface members

        #region Protected fields

        // Abstract methods - to be implemented
        protected abstract CALRINO_NLDAPI_STATUS GetApiVersionImpl(ref uint _major, ref uint _minor);
        /// <summary>
        /// Each Impl receives exactly the arguments its public wrapper received, ref parameters
        /// included, and its return value becomes the status the native caller sees.
        /// </summary>
        protected abstract CALRINO_NLDAPI_STATUS GetNLDNotificationAsyncImpl(ulong _clientKey, ref NLDClientReport _report);
        protected abstract CALRINO_NLDAPI_STATUS CancelGetNLDNotificationAsyncImpl(ulong _clientKey);
        protected abstract CALRINO_NLDAPI_STATUS RegisterNLDThresholdsImpl(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results);
        protected abstract CALRINO_NLDAPI_STATUS UnregisterNLDThresholdsImpl(ulong _clientKey, IntPtr _nldThresholdIDs, IntPtr _results);
        protected abstract CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholdsImpl(IntPtr _nldThresholds);
        protected abstract CALRINO_NLDAPI_STATUS DisconnectNLDClientImpl(UInt64 _clientKey);
        protected abstract CALRINO_NLDAPI_STATUS RegisterForPeriodicReportsImpl(UInt64 _clientKey);
        protected abstract CALRINO_NLDAPI_STATUS UnregisterPeriodicReportsImpl(UInt64 _clientKey);

        // Delegates to be registered to RPC server wrapper

        // NLD Delegates
        protected RpcServerNLDDelegates.GetApiVersionDelegate m_getApiVersionDelegate;
        /// <summary>
        /// These hold the delegate objects handed to native code. They must not be replaced or
        /// cleared between Init and Dispose, because native code keeps using the pointers
        /// registered from the originals.
        /// </summary>
        protected RpcServerNLDDelegates.GetNLDNotificationAsyncDelegate m_getNLDNotificationAsyncDelegate;
        protected RpcServerNLDDelegates.CancelGetNLDNotificationAsyncDelegate m_cancelGetNLDNotificationAsyncDelegate;
        protected RpcServerNLDDelegates.RegisterNLDThresholdsDelegate m_registerNLDThresholdsDelegate;
        protected RpcServerNLDDelegates.UnregisterNLDThresholdsDelegate m_unregisterNLDThresholdsDelegate;
        protected RpcServerNLDDelegates.GetRegisteredNLDThresholdsDelegate m_getRegisteredNLDThresholdsDelegate;
        protected RpcServerNLDDelegates.DisconnectNLDClientDelegate m_disconnectNLDClientDelegate;
        protected RpcServerNLDDelegates.RegisterForPeriodicReportsDelegate m_registerForPeriodicReportsDelegate;
        protected RpcServerNLDDelegates.UnregisterPeriodicReportsDelegate m_unregisterPeriodicReportsDelegate;

        // Dependencies
        private IRpcServerNLDWrapper m_rpcServerNLDWrapper;

        #endregion Protected fields
    }
}
