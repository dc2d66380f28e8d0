/*
 * Manages the lifecycle of a feature bound to an audio endpoint. When microphone access is
 * granted, Initialize starts a background task that finds or waits for an endpoint matching the
 * derived class's selector and then calls InitializeFeature on it; whenever no real endpoint is in
 * use, InitDummyProxy is called instead. Uninitialize cancels and joins that task, then tears the
 * feature down under the shared lock. Losing the endpoint or a change in microphone permission
 * runs this cycle again, and Dispose detaches the permission handler and uninitializes. The flags
 * m_isInitializing and m_isInitialized, guarded by m_lock, stop Initialize from starting a new
 * attempt while one is running or the feature is already up.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.EndpointTracking;
using MiteRia.Core.EndpointManagement;
using MiteRia.Logger;
using MiteRia.Core.DataTypes;

namespace MiteRia.Feature
{
    //Children should specify how to: 
    //- initialize feature (InitializeFeature, InitDummyProxy), 
    //- uninitialize feature (UninitializeFeature), 
    //- return action for an event it supports (GetFunctionDelegate)
    //- return selector condition for their endpoint (GetEndpointSelector)
    public abstract class FeatureTemplate : IFeature, IDisposable
    {
        public virtual string Name
        {
            // Reports the runtime type name, so log messages name the concrete derived feature
            // rather than this base class.
            get { return this.GetType().Name; }
        }

        protected readonly object m_lock = new object();
        protected readonly IEndpointDeviceManager m_endpointManager;
        protected readonly IMicrophoneAccessVerifier m_micVerifier;
        protected readonly ServiceLogComponentsMask m_mask;
        protected IKsEndpointProxy m_endpointProxy;
        /// <summary>
        /// Created for each background initialization attempt; Uninitialize cancels it to end
        /// AwaitEndpoint or the wait on InitializeFeature.
        /// </summary>
        CancellationTokenSource m_cancellationToken;
        Task m_initializationTask;
        bool m_disposed;
        /// <summary>
        /// Set by Initialize when it launches the background task and cleared in that task's
        /// finally block, so a second Initialize call made while waiting for an endpoint returns
        /// early instead of starting another task.
        /// </summary>
        bool m_isInitializing;
        /// <summary>
        /// Set only by the background task after InitializeFeature completes, and cleared by
        /// Uninitialize after UninitializeFeature.
        /// </summary>
        protected bool m_isInitialized;

        // Specifies which function (storing callback method info) should be returned for the event from CoreEventType enum.
        public abstract Action<object> GetFunctionDelegate(CoreEventType _eventType);
        // Returns a selector used by endpoint manager when searching for a endpoint.
        protected abstract IEndpointSelector GetEndpointSelector();
        // Methods handling initialization and uninitialization of an actual enpoint proxy implementing feature.
        protected abstract void InitDummyProxy();
        protected abstract void InitializeFeature(IKsEndpointProxy _endpoint);
        protected abstract void UninitializeFeature();

        public FeatureTemplate(IEndpointDeviceManager _endpointManager, IMicrophoneAccessVerifier _micVerifier, ServiceLogComponentsMask _mask)
        {
            this.m_endpointManager = _endpointManager;
            this.m_micVerifier = _micVerifier;
            // The handler stays attached until Dispose removes it, so permission changes can
            // re-initialize the feature at any time before disposal.
            this.m_micVerifier.OnPermissionChanged += OnMicrophoneAccessChanged;
            this.m_mask = _mask;
        }

        // Try to acquire an endpoint and initialize a feature with it.
        public virtual void Initialize()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Initializing feature: " + this.Name + ".", m_mask);
            lock (this.m_lock)
            {
                if (this.m_isInitialized || this.m_isInitializing)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Feature: " + this.Name + " already initialized.", m_mask);
                    return;
                }
                try
                {
                    if (this.m_micVerifier.GetMicrophoneAccessibility())
                    {
                        this.m_isInitializing = true;
                        //Initialize a proxy.
                        this.m_cancellationToken = new CancellationTokenSource();
                        // The selector is requested inside the task, so GetEndpointSelector and
                        // the endpoint search run off the caller's thread, and Initialize returns
                        // as soon as the lock is released.
                        m_initializationTask = Task.Run(() => { this.InitializeOnValidEndpoint(this.GetEndpointSelector()); });
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogWarningMessage("Microphone is inaccessible. Cannot initialize feature " + this.Name + ".", m_mask);
                        this.InitDummyProxy();
                    }
                }
                catch (Exception e)
                {
                    AudioServiceLogger.Instance.LogErrorMessage("Exception during initialization of feature " + this.Name + ": " + e + ".", m_mask);
                    this.InitDummyProxy();
                }
            }
        }

        public virtual void Uninitialize()
        {
            AudioServiceLogger.Instance.LogInfoMessage("Uninitializing feature: " + this.Name + ".", m_mask);
            try
            {
                // Make sure the initialization task is finished.
                if (this.m_cancellationToken != null)
                {
                    this.m_cancellationToken.Cancel();
                    this.m_initializationTask?.Wait();
                }
                
                lock (this.m_lock)
                {
                    if (this.m_endpointProxy != null)
                    {
                        // Detached before teardown so this proxy's later unavailability events no
                        // longer reach OnEndpointUnavailable.
                        this.m_endpointProxy.EndpointUnavailable -= this.OnEndpointUnavailable;
                    }
                    // When the background task was cancelled before InitializeFeature finished,
                    // the flag is false and UninitializeFeature is skipped.
                    if (this.m_isInitialized)
                    {
                        this.UninitializeFeature();
                        this.m_isInitialized = false;
                        AudioServiceLogger.Instance.LogInfoMessage("Feature: " + this.Name + " uninitialized.", m_mask);
                        return;
                    }
                    AudioServiceLogger.Instance.LogInfoMessage("Feature: " + this.Name + " already uninitialized.", m_mask);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Exception during uninitialization of feature " + this.Name + ": " + e + ".", m_mask);
            }
        }

        private void InitializeOnValidEndpoint(IEndpointSelector _selector)
        {
            bool success;
            try
            {
                // Get an endpoint from selector once, it will be only removed on disconnect.
                success = m_endpointManager.GetEndpoint(_selector, out this.m_endpointProxy);
                if (!success)
                {
                    //init dummy till it arrives
                    this.InitDummyProxy();
                    AudioServiceLogger.Instance.LogInfoMessage("Feature " + this.Name + " waiting for endpoint arrival.", m_mask);
                    if (this.m_endpointManager.AwaitEndpoint(_selector, this.m_cancellationToken.Token, out this.m_endpointProxy))
                    {
                        AudioServiceLogger.Instance.LogInfoMessage("Initializing " + this.Name + " on endpoint arrival: " + this.m_endpointProxy + ".", m_mask);
                        success = true;
                    }
                }
                if (success)
                {
                    //subscribe to unavailability and initialize
                    this.m_endpointProxy.EndpointUnavailable += this.OnEndpointUnavailable;
                    AudioServiceLogger.Instance.LogInfoMessage("Initializing " + this.Name + " on endpoint: " + this.m_endpointProxy + ".", m_mask);
                    lock (this.m_lock)
                    {
                        if (!this.m_isInitialized)
                        {
                            // Initialize a feature with a found endpoint.
                            Task.Run(() => { this.InitializeFeature(this.m_endpointProxy); }, this.m_cancellationToken.Token).Wait(this.m_cancellationToken.Token);
                            this.m_isInitialized = true;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Initialization of feature " + this.Name + " was canceled.", m_mask);
                return;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage("Exception during waiting for endpoint and initializing feature " + this.Name + ": " + e + ".", m_mask);
            }
            finally
            {
                // Runs on every exit path, including the return after cancellation. A failed,
                // cancelled or endpoint-less attempt therefore ends on the dummy proxy, and
                // m_isInitializing is cleared so a later Initialize can retry.
                lock (this.m_lock)
                {
                    if (!this.m_isInitialized)
                    {
                        this.InitDummyProxy();
                    }
                    this.m_isInitializing = false;
                }
            }
        }

        protected virtual void OnEndpointUnavailable(object sender, EventArgs e)
        {
            AudioServiceLogger.Instance.LogWarningMessage("Endpoint for feature " + this.Name + " became unavailable. Switching to dummy proxy.", ServiceLogComponentsMask.AudioService);
            // Uninitialize joins the finished initialization task and tears the feature down.
            // Initialize then starts a fresh attempt that waits for the endpoint to reappear,
            // using the dummy proxy meanwhile.
            this.Uninitialize();
            this.Initialize();
        }

        protected virtual void OnMicrophoneAccessChanged(object sender, bool _accessible)
        {
            if (!_accessible)
            {
                AudioServiceLogger.Instance.LogWarningMessage("Microphone became inaccessible. Uninitializing feature " + this.Name + ".", ServiceLogComponentsMask.AudioService);
                // Uninitialize does not itself install a dummy proxy when tearing down an
                // initialized feature, so it is installed here.
                this.Uninitialize();
                this.InitDummyProxy();
            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage("Microphone became accessible. Reinitializing feature " + this.Name + ".", ServiceLogComponentsMask.AudioService);
                // Initialize returns early if an attempt is running or the feature is already up,
                // so repeated access grants start no duplicate attempt.
                this.Initialize();
            }
        }
        protected virtual void Dispose(bool _disposing)
        {
            // The flag turns any Dispose call after the first into a no-op, so the handler is
            // removed and Uninitialize runs only once.
            if (!m_disposed)
            {
                if (_disposing)
                {
                    m_micVerifier.OnPermissionChanged -= OnMicrophoneAccessChanged;
                    Uninitialize();
                }
                m_disposed = true;
            }
        }

        public virtual void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
