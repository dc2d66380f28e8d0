/*
 * Keeps a locked list of endpoint proxies in step with the audio devices the native layer reports,
 * and lets callers pick an endpoint or wait for one. The constructor subscribes to the scheduler's
 * DeviceStateChanged, has the native layer enumerate devices, and fills the list from
 * GetEndpoints. An Active state change registers the device natively, refreshes the list and
 * raises the private DeviceAdded event. Any other state marks the matching proxy NotPresent and
 * drops it from the list. AwaitEndpoint checks the list, then waits on a task that a temporary
 * DeviceAdded handler completes once the selector matches, unless the token cancels first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.EndpointTracking;
using MiteRia.DataTypes;
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger;

namespace MiteRia.Core.EndpointManagement
{
    using DataTypes = MiteRia.DataTypes;

    public class EndpointDeviceManager : IEndpointDeviceManager
    {
        //------------------------------------- Private fields section -------------------------------------

        private bool m_disposedValue = false;

        /// <summary>
        /// Source of DeviceStateChanged; subscribed in the constructor and unsubscribed in Dispose.
        /// </summary>
        private readonly IEndpointActionScheduler m_endpointActionScheduler;

        private readonly IKsEndpointProxyExFactory m_endpointProxyFactory;
     
        private readonly IEndpointDeviceManagerWrapper m_endpointDMWrapper;

        /// <summary>
        /// Guards m_endpointProxyList for the event handlers, the lookups and AwaitEndpoint's
        /// waiting handler.
        /// </summary>
        private readonly object m_endpointsLock;

        /// <summary>
        /// Holds at most one proxy per DeviceId, since UpdateEndpointProxyList refreshes an
        /// existing entry rather than adding a second.
        /// </summary>
        private readonly List<IKsEndpointProxyEx> m_endpointProxyList;

        //------------------------------------- Events & delegetas section -------------------------------------

        private delegate void DeviceAddedHandler(string deviceId);
        /// <summary>
        /// Raised only by AddDevice after a successful native add and list refresh; AwaitEndpoint
        /// attaches and detaches its own handler here.
        /// </summary>
        private event DeviceAddedHandler DeviceAdded;

        //------------------------------------- Public methods section -------------------------------------

        public EndpointDeviceManager(IEndpointActionScheduler _endpointActionScheduler,
            IKsEndpointProxyExFactory _endpointProxyFactory,
            IEndpointDeviceManagerWrapper _endpointDMWrapper)
        {
            // Any failure is rethrown as a plain Exception whose message embeds the original; the
            // original is not attached as InnerException.
            try
            {
                m_endpointsLock = new object();
                m_endpointProxyList = new List<IKsEndpointProxyEx>();

                m_endpointActionScheduler = _endpointActionScheduler;
                // Subscribes before the first enumeration, so state changes raised while
                // construction continues are already routed to AddDevice and RemoveDevice.
                m_endpointActionScheduler.DeviceStateChanged += OnDeviceStateChanged;

                m_endpointProxyFactory = _endpointProxyFactory;

                m_endpointDMWrapper = _endpointDMWrapper;
                m_endpointDMWrapper.EnumerateAudioDevices();

                // UpdateEndpointProxyList logs and swallows its own failures, so construction can
                // finish with an empty list.
                UpdateEndpointProxyList();
            }
            catch (Exception e)
            {
                throw new Exception($"Exception during EndpointDeviceManager initialization. Internal msg: {e}.");
            }
        }

        protected virtual void Dispose(bool _disposing)
        {
            // Guards against repeat calls: a second Dispose does nothing.
            if (!m_disposedValue)
            {
                if (_disposing)
                {
                    lock (m_endpointsLock)
                        m_endpointProxyList.Clear();

                    // After this no further scheduler events reach AddDevice or RemoveDevice.
                    m_endpointActionScheduler.DeviceStateChanged -= OnDeviceStateChanged;
                }
                        
                m_disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public bool GetEndpoint(IEndpointSelector _endpointSelector, out IKsEndpointProxy _endpoint)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "GetEndpoint called.", ServiceLogComponentsMask.EndpointManager);

            lock (m_endpointsLock)
            {
                // The selector sees the whole list under the lock; a null result means no match
                // and makes the method return false.
                _endpoint = _endpointSelector.GetEndpoint(m_endpointProxyList);
                if (_endpoint != null)
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"Endpoint found: {_endpoint}.",
                        ServiceLogComponentsMask.EndpointManager);

                    return true;
                }

                AudioServiceLogger.Instance.LogWarningMessage(
                    "No endpoint found.", ServiceLogComponentsMask.EndpointManager);
                return false;
            }
        }

        public bool AwaitEndpoint(IEndpointSelector _endpointSelector, 
            CancellationToken _cancellationToken, out IKsEndpointProxy _endpoint)
        {
            _endpoint = null;

            AudioServiceLogger.Instance.LogInfoMessage(
                "AwaitEndpoint called.", ServiceLogComponentsMask.EndpointManager);

            lock (m_endpointsLock)
            {
                // Fast path: if a match already exists, no handler is registered and nothing
                // waits.
                _endpoint = _endpointSelector.GetEndpoint(m_endpointProxyList);

                if (_endpoint != null)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        "Endpoint found during initial check.", ServiceLogComponentsMask.EndpointManager);

                    return true;
                }
            }

            // Completed with true by the handler below when a match appears, or cancelled through
            // the token registration.
            var tcs = new TaskCompletionSource<bool>();
            // Runs on whatever thread raises DeviceAdded. It re-runs the selector over the whole
            // list, not just the added device, so an unrelated arrival leaves the task pending.
            DeviceAddedHandler handler = (deviceId) =>
            {
                lock (m_endpointsLock)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        $"Verifying after endpoint {deviceId} activation.", ServiceLogComponentsMask.EndpointManager);

                    if (_endpointSelector.GetEndpoint(m_endpointProxyList) != null)
                    {
                        AudioServiceLogger.Instance.LogInfoMessage(
                            "Valid endpoint activated.", ServiceLogComponentsMask.EndpointManager);
                        tcs.TrySetResult(true);
                    }
                }
            };

            DeviceAdded += handler;
            try
            {
                using (_cancellationToken.Register(() => tcs.TrySetCanceled()))
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        "Waiting for endpoint to become available.", ServiceLogComponentsMask.EndpointManager);

                    // Blocks until the handler sets the result; cancelling the token ends the wait
                    // with an OperationCanceledException.
                    tcs.Task.Wait(_cancellationToken);
                }

                // The selector runs again because the list may have changed after the handler
                // matched; the return value reflects the current list.
                lock (m_endpointsLock)
                    _endpoint = _endpointSelector.GetEndpoint(m_endpointProxyList);
 
                if (_endpoint != null)
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"Endpoint found after waiting: {_endpoint}.",
                        ServiceLogComponentsMask.EndpointManager);
                }
                else
                {
                    AudioServiceLogger.Instance.LogWarningMessage(
                        "Endpoint not found after waiting.", ServiceLogComponentsMask.EndpointManager);
                }

                return _endpoint != null;
            }
            catch (OperationCanceledException)
            {
                AudioServiceLogger.Instance.LogWarningMessage(
                    "AwaitEndpoint operation was canceled.", ServiceLogComponentsMask.EndpointManager);
                return false;
            }
            finally
            {
                // The handler is detached on every exit path, including cancellation, so the
                // closure no longer runs on later device arrivals.
                DeviceAdded -= handler;
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Event handler unregistered.", ServiceLogComponentsMask.EndpointManager);
            }
        }

        //------------------------------------- Private methods section -------------------------------------

        private void OnDeviceStateChanged(object _sender, DeviceStateChangedEventArgs _deviceStataChangeArgs)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                $"OnDeviceStateChanged called for DeviceId: {_deviceStataChangeArgs.DeviceId}, DeviceState: {_deviceStataChangeArgs.DeviceState}"
                , ServiceLogComponentsMask.EndpointManager);

            // Only Active counts as an arrival; every other state value is handled as a removal.
            if (_deviceStataChangeArgs.DeviceState == DataTypes.ComTypes.DeviceState.Active)
            {
                AddDevice(_deviceStataChangeArgs.DeviceId);
            }
            else
            {
                RemoveDevice(_deviceStataChangeArgs.DeviceId);
            }
        }

        private void AddDevice(string _deviceId)
        {
            try
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    $"Adding device with ID: {_deviceId}.", ServiceLogComponentsMask.EndpointManager);

                lock (m_endpointsLock)
                {
                    // A proxy with the same Id is marked NotPresent but left in the list. The
                    // later UpdateEndpointProxyList sees IsActive false and sets it back to
                    // Active.
                    var endpointProxy = m_endpointProxyList.FirstOrDefault(ep => ep.DeviceId == _deviceId);
                    if (endpointProxy != null)
                    {
                        AudioServiceLogger.Instance.LogWarningMessage($"Device already added, updating endpoint device proxy: {_deviceId}.",
                            ServiceLogComponentsMask.EndpointManager);

                        endpointProxy.UpdateDeviceState(DataTypes.ComTypes.DeviceState.NotPresent);
                    }
                }

                // The native add runs outside the lock. Only on success is the list refreshed
                // before DeviceAdded fires, so waiting handlers check the updated list.
                if (m_endpointDMWrapper.AddDevice(_deviceId))
                {
                    UpdateEndpointProxyList();
                    DeviceAdded?.Invoke(_deviceId);
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        "Failed to add device with ID: " + _deviceId + ".", ServiceLogComponentsMask.EndpointManager);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so a failure here never propagates back
                // to the scheduler that raised the event.
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception during adding device with ID: {_deviceId}. Internal msg: {e}.", ServiceLogComponentsMask.EndpointManager);
            }
        }

        public void RemoveDevice(string _deviceId)
        {
            try
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Removing device with ID: " + _deviceId + ".", ServiceLogComponentsMask.EndpointManager);

                bool isDeviceRemoved = false;

                lock (m_endpointsLock)
                {
                    var endpointProxy = m_endpointProxyList.FirstOrDefault(ep => ep.DeviceId == _deviceId);
                    if (endpointProxy != null)
                    {
                        // The proxy is marked NotPresent before removal, so a caller still holding
                        // it from GetEndpoint can see that the device went away.
                        endpointProxy.UpdateDeviceState(DataTypes.ComTypes.DeviceState.NotPresent);
                        // The proxy is only removed from the managed list; nothing here calls the
                        // native RemoveDevice.
                        isDeviceRemoved = m_endpointProxyList.Remove(endpointProxy);
                    }
                    else
                        AudioServiceLogger.Instance.LogWarningMessage(
                            "No endpoint found for DeviceId: " + _deviceId + ".", ServiceLogComponentsMask.EndpointManager);

                    AudioServiceLogger.Instance.LogInfoMessage(
                        $"Device with ID: {_deviceId} removed: {isDeviceRemoved}, devices left: {m_endpointProxyList.Count()}.", 
                        ServiceLogComponentsMask.EndpointManager);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception during removing device with ID: {_deviceId}. Internal msg: {e}.", ServiceLogComponentsMask.EndpointManager);
            }
        }

        private void UpdateEndpointProxyList()
        {
            try
            {
                AudioServiceLogger.Instance.LogInfoMessage(
                    "Updating endpoint proxy list.", ServiceLogComponentsMask.EndpointManager);

                // When GetEndpoints fails, the error is logged and the existing list is left
                // untouched.
                if (m_endpointDMWrapper.GetEndpoints(out var endpointList))
                {
                    AudioServiceLogger.Instance.LogInfoMessage($"Endpoints count {endpointList.Count}",
                        ServiceLogComponentsMask.EndpointManager);

                    lock (m_endpointsLock)
                    {
                        foreach (var endpoint in endpointList)
                        {
                            // Matches a native record to a proxy by comparing the proxy's DeviceId
                            // with the record's Id.
                            var endpointProxyEx = m_endpointProxyList.FirstOrDefault(ep => ep.DeviceId.Equals(endpoint.Id));

                            if (endpointProxyEx != null)
                            {
                                // Existing proxies are refreshed in place. For example, after
                                // AddDevice marks a re-added device NotPresent, this step updates
                                // its data and sets it Active again.
                                endpointProxyEx.UpdateEndpointProxy(endpoint);

                                if (!endpointProxyEx.IsActive)
                                    endpointProxyEx.UpdateDeviceState(DataTypes.ComTypes.DeviceState.Active);
                            }
                            else
                            {
                                AudioServiceLogger.Instance.LogInfoMessage($"Adding new endpoint proxy: {endpoint}.",
                                    ServiceLogComponentsMask.AudioService);

                                // Records with no matching proxy get a new one from the factory.
                                // Proxies for endpoints missing from this report are not removed
                                // here; only RemoveDevice removes them.
                                IKsEndpointProxyEx newEndpointProxy = m_endpointProxyFactory.Create(endpoint);

                                m_endpointProxyList.Add(newEndpointProxy);
                            }
                        }
                    }
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(
                        "GetEndpoints call failed.", ServiceLogComponentsMask.EndpointManager);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception during updating endpoint proxy list. Internal msg: {e}.", ServiceLogComponentsMask.EndpointManager);
            }
        }
    }
}
