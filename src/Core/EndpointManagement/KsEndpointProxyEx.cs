/*
 * Wraps an EndpointProxy and a kernel-streaming property wrapper behind one lock, tracking whether
 * the device is active and gating each wave property call on that state. UpdateEndpointProxy swaps
 * the proxy and UpdateDeviceState changes the state. The getters and KsWave* calls read both under
 * the same lock, so no call sees a half-updated pair. Leaving the Active state raises
 * EndpointUnavailable, and new instances start as Active.
 */
using System;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes;
using MiteRia.DataTypes.ComTypes;
using MiteRia.Logger;

namespace MiteRia.Core.EndpointManagement
{
    public class KsEndpointProxyEx : IKsEndpointProxyEx, IKsEndpointProxy
    {
        #region Public Constructors
        /// <summary>
        /// Creates new KsEndpointProxyEx wrapping given proxy.
        /// </summary>
        /// <param name="_ksPropertyWrapper">Ks property wrapper for the used endpoint.</param>
        /// <param name="_proxy">Proxy to be wrapped.</param>
        public KsEndpointProxyEx(IKsPropertyWrapper _ksPropertyWrapper, EndpointProxy _proxy)
        {
            m_ksPropertyWrapper = _ksPropertyWrapper;
            m_endpointProxy = _proxy;
        }
        #endregion

        #region Public Properties
        public string FriendlyName
        {
            get
            {
                lock (m_lock)
                {
                    // With no proxy stored, the name and id read as null instead of throwing, and
                    // the flag getters below report false.
                    return m_endpointProxy?.FriendlyName;
                }
            }
        }

        public string DeviceId
        {
            get
            {
                lock (m_lock)
                {
                    return m_endpointProxy?.Id;
                }
            }
        }

        public bool IsIntegratedArray
        {
            get
            {
                lock (m_lock)
                {
                    return m_endpointProxy != null && m_endpointProxy.IsIntegratedArray;
                }
            }
        }

        public bool IsSpeechModeSupported
        {
            get
            {
                lock (m_lock)
                {
                    return m_endpointProxy != null && m_endpointProxy.IsSpeechModeSupported;
                }
            }
        }

        public bool IsActive
        {
            get
            {
                lock (m_lock)
                {
                    return m_deviceState == DeviceState.Active;
                }
            }
        }
        #endregion

        #region Public Methods
        public void UpdateDeviceState(DeviceState _state)
        {
            // The log lines outside the lock call FriendlyName, which takes the lock itself;
            // inside the lock, the nested FriendlyName and DeviceId reads re-enter it, which a
            // Monitor-based lock allows on the same thread.
            AudioServiceLogger.Instance.LogInfoMessage($"Updating device state for {FriendlyName} to {_state}.", ServiceLogComponentsMask.EndpointManager);

            lock (m_lock)
            {
                m_deviceState = _state;

                // Every update to a non-active state raises the event, so setting such a state
                // twice raises it twice. Handlers run while the lock is held, so other threads
                // using this object wait until the handlers return.
                if (_state != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogWarningMessage($"Device {FriendlyName} (DeviceId: {DeviceId}) is no longer active. Triggering EndpointUnavailable event.", ServiceLogComponentsMask.EndpointManager);
                    OnEndpointUnavailable();
                }
            }

            AudioServiceLogger.Instance.LogInfoMessage($"Device state for {FriendlyName} updated to {_state}.", ServiceLogComponentsMask.EndpointManager);
        }

        public void UpdateEndpointProxy(EndpointProxy _endpoint)
        {
            lock (m_lock)
            {
                // The proxy is replaced only when none is stored or the stored one is not Equals
                // to the argument. A new EndpointProxy is built from the argument rather than
                // keeping the caller's reference, and the device state is left unchanged.
                if (m_endpointProxy == null || !m_endpointProxy.Equals(_endpoint))
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Updating endpoint proxy for " + FriendlyName + ".", ServiceLogComponentsMask.EndpointManager);
                    m_endpointProxy = new EndpointProxy(_endpoint);
                }
                else
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Endpoint proxy for " + FriendlyName + " is already up to date.", ServiceLogComponentsMask.EndpointManager);
                }
            }
        }

        public uint GetPinId(PinType _pinType)
        {
            lock (m_lock)
            {
                // Unlike the KsWave* calls, this does not check the device state; only ACA and NLD
                // are mapped, and any other PinType throws ArgumentOutOfRangeException.
                switch (_pinType)
                {
                    case PinType.ACA:
                        return m_endpointProxy.AcaPinId;
                    case PinType.NLD:
                        return m_endpointProxy.NLDPinId;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(_pinType), _pinType, "Invalid PinType requested.");
                }
            }
        }

        public uint KsWavePropertyCall(IntPtr _ksProperty,
            uint _propertySize,
            IntPtr _propertyData,
            uint _propertyDataSize,
            ref uint _bytesReturned)
        {
            lock (m_lock)
            {
                // Each KsWave* call checks the state under the same lock it holds for the wrapper
                // call, so the state cannot change between check and call. When inactive, it logs
                // and returns 0xC0000001 without calling the wrapper.
                if (m_deviceState != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Device {FriendlyName} state is {m_deviceState}, not active.");
                    return 0xC0000001;
                }
                return m_ksPropertyWrapper.KsPropertyCall(m_endpointProxy.WaveKsControl, _ksProperty, _propertySize,
                    _propertyData, _propertyDataSize, ref _bytesReturned);
            }
        }

        public uint KsWavePropertyGetSizeCall(IntPtr _ksProperty, uint _propertySize, out uint _propertyDataSize)
        {
            // Zeroed before the lock so the out parameter is assigned on the early-return path
            // too; the same variable is then passed by ref, so the wrapper starts from 0.
            _propertyDataSize = 0;
            lock (m_lock)
            {
                if (m_deviceState != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Device {FriendlyName} state is {m_deviceState}, not active.");
                    return 0xC0000001;
                }
                return m_ksPropertyWrapper.KsPropertyGetSizeCall(m_endpointProxy.WaveKsControl, _ksProperty, _propertySize, ref _propertyDataSize);
            }
        }

        /// <summary>
        /// Typed overloads pass the property structure itself instead of a pointer and size, and
        /// all target WaveKsControl of the current proxy.
        /// </summary>
        public uint KsWavePropertyCall<KsPropertyType>(KsPropertyType _ksProperty,
            MemoryRegion _propertyData,
            ref uint _bytesReturned)
        {
            lock (m_lock)
            {
                if (m_deviceState != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Device {FriendlyName} state is {m_deviceState}, not active.");
                    return 0xC0000001;
                }
                return m_ksPropertyWrapper.KsPropertyCall(m_endpointProxy.WaveKsControl, _ksProperty,
                    _propertyData, ref _bytesReturned);
            }
        }

        public uint KsWavePropertyCall<KsPropertyType>(KsPropertyType _ksProperty, ref uint _bytesReturned)
        {
            lock (m_lock)
            {
                if (m_deviceState != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Device {FriendlyName} state is {m_deviceState}, not active.");
                    return 0xC0000001;
                }
                return m_ksPropertyWrapper.KsPropertyCall(m_endpointProxy.WaveKsControl, _ksProperty, ref _bytesReturned);
            }
        }

        public uint KsWavePropertyGetSizeCall<KsPropertyType>(KsPropertyType _ksProperty, out uint _requiredSize)
        {
            // As in the pointer overload, the out value stays 0 when the device is inactive.
            _requiredSize = 0;
            lock (m_lock)
            {
                if (m_deviceState != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Device {FriendlyName} state is {m_deviceState}, not active.");
                    return 0xC0000001;
                }
                return m_ksPropertyWrapper.KsPropertyGetSizeCall(m_endpointProxy.WaveKsControl, _ksProperty, out _requiredSize);
            }
        }

        /// <summary>
        /// Set variant that passes _propertyData to the wrapper's KsPropertySetCall, behind the
        /// same active check.
        /// </summary>
        public uint KsWavePropertySetCall<KsPropertyType, PropertyDataType>(KsPropertyType _ksProperty,
            PropertyDataType _propertyData,
            ref uint _bytesReturned)
        {
            lock (m_lock)
            {
                if (m_deviceState != DeviceState.Active)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Device {FriendlyName} state is {m_deviceState}, not active.");
                    return 0xC0000001;
                }
                return m_ksPropertyWrapper.KsPropertySetCall(m_endpointProxy.WaveKsControl, _ksProperty, _propertyData,
                    ref _bytesReturned);
            }
        }

        public override string ToString()
        {
            lock (m_lock)
            {
                // Read under the lock so the printed proxy and state belong to the same moment.
                return $"EndpointProxy: [{m_endpointProxy}], DeviceState: {m_deviceState}";
            }
        }
        #endregion

        #region Private Methods
        private void OnEndpointUnavailable()
        {
            // With no subscribers, the null-conditional invoke does nothing.
            EndpointUnavailable?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Public Events
        public event EventHandler EndpointUnavailable;
        #endregion

        #region Private Members
        /// <summary>
        /// Guards m_endpointProxy and m_deviceState; every public member that reads or writes
        /// either one takes this lock.
        /// </summary>
        private readonly object m_lock = new object();
        private EndpointProxy m_endpointProxy;
        private DeviceState m_deviceState = DeviceState.Active;
        private readonly IKsPropertyWrapper m_ksPropertyWrapper;
        #endregion
    }
}
