using System;
using MiteRia.NoiseLevelDetector.NLDControl;
using MiteRia.NoiseLevelDetector.RPC;
using System.Runtime.CompilerServices;
using MiteRia.Logger;

namespace MiteRia.NoiseLevelDetector.Proxy
{ 
    /// <summary>
    /// Implementation of NLD Audio Driver Commuincation Proxy for production environment
    /// Handling calls from the NLDProxyBase by forwarding them to NLDControl
    /// </summary>
    public class NLDProxyProductionImplementation : RpcNLDProxyBase
    {
        //Major API version
        private const uint m_majorApiVersion = 1;

        //Minor API version
        private const uint m_minorApiVersion = 1;
             
        /// <summary>
        /// Reference to NLD controller
        /// </summary>
        private readonly INLDController m_nldController = null;

        /// <summary>
        /// Assign the component handled by the class
        /// Assign also prefix for logging messages
        /// </summary>
        private const ServiceLogComponentsMask m_component = ServiceLogComponentsMask.NLD;
        
        /// <summary>
        /// Constructor
        /// </summary>
        public NLDProxyProductionImplementation(IRpcServerNLDWrapper _rpcServerNLDWrapper, INLDController _nldController) :
            base(_rpcServerNLDWrapper)
        {
            // The controller is stored as given and never checked, so every forwarding method
            // below needs a non-null controller or it throws.
            m_nldController = _nldController;
        }

        /// <summary>
        /// Get NLD API version.
        /// Always return 1.1 as the version.
        /// </summary>
        /// <param name="_major">Major version</param>
        /// <param name="_minor">Minor version</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>
        protected override CALRINO_NLDAPI_STATUS GetApiVersionImpl(ref UInt32 _major, ref UInt32 _minor)
        {
            // The version is fixed by the two constants and never depends on the driver or the
            // controller.
            _major = m_majorApiVersion;
            _minor = m_minorApiVersion;

            // Prefix() returns the caller's member name, so the log line reads like
            // "GetApiVersionImpl 1.1".
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("{0} {1}.{2}", Prefix(), _major, _minor), m_component);
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
        }


        /// <summary>
        /// Get client pended report
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <param name="_report">Client report</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>
        protected override CALRINO_NLDAPI_STATUS GetNLDNotificationAsyncImpl(UInt64 _clientKey, ref NLDClientReport _report)
        {
            // Any exception from the controller is logged and turned into a generic failure
            // status, so it never leaves the RPC layer.
            try
            {
                return m_nldController.GetNLDNotification(_clientKey, ref _report);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exception: {0}", ex), m_component);
            }

            // This line is reached only when the controller threw; a status returned by the
            // controller passes through unchanged.
            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        /// <summary>
        /// Cancel pending get
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>

        protected override CALRINO_NLDAPI_STATUS CancelGetNLDNotificationAsyncImpl(UInt64 _clientKey)
        {
            try
            {
                // A cancel that throws is reported to the client as a generic failure, just like a
                // failed get.
                return m_nldController.CancelGetNLDNotification(_clientKey);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exception: {0}", ex), m_component);
            }

            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        /// <summary>
        /// Client Register thresholds list
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <param name="_nldThresholds">List of thresholds</param>
        /// <param name="_results">Result of register operation</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>

        protected override CALRINO_NLDAPI_STATUS RegisterNLDThresholdsImpl(UInt64 _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            try
            {
                // The thresholds and results pointers are passed to the controller as raw
                // addresses; this class never reads or writes them.
                return m_nldController.RegisterNLDThresholds(_clientKey, _nldThresholds, _results);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exception: {0}", ex), m_component);
            }

            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        /// <summary>
        /// Client unregister thresholds list
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <param name="_nldThresholds">List of thresholds</param>
        /// <param name="_results">Status of unregister operation</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>

        protected override CALRINO_NLDAPI_STATUS UnregisterNLDThresholdsImpl(UInt64 _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            try
            {
                return m_nldController.UnregisterNLDThresholds(_clientKey, _nldThresholds, _results);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exception: {0}", ex), m_component);
            }

            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        /// <summary>
        /// Get Registered thresholds list
        /// </summary>
        /// <param name="_nldThresholds">List of thresholds</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>

        protected override CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholdsImpl(IntPtr _nldThresholds)
        {
            try
            {
                return m_nldController.GetRegisteredNLDThresholds(_nldThresholds);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exception: {0}", ex), m_component);
            }

            return CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
        }

        /// <summary>
        /// Client disconnection
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>
        protected override CALRINO_NLDAPI_STATUS DisconnectNLDClientImpl(UInt64 _clientKey)
        {
            // Unlike the threshold and notification calls, this one has no try/catch, so a
            // controller exception reaches the base class.
            return m_nldController.DisconnectNLDClient(_clientKey);
        }

        /// <summary>
        /// Register client for periodic reports
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>
        protected override CALRINO_NLDAPI_STATUS RegisterForPeriodicReportsImpl(UInt64 _clientKey)
        {
            return m_nldController.RegisterForPeriodicReports(_clientKey);
        }

        /// <summary>
        /// Unregister client from periodic reports
        /// </summary>
        /// <param name="_clientKey">The client identifier</param>
        /// <returns>CALRINO_NLDAPI_STATUS</returns>
        protected override CALRINO_NLDAPI_STATUS UnregisterPeriodicReportsImpl(UInt64 _clientKey)
        {
            return m_nldController.UnregisterPeriodicReports(_clientKey);
        }

        /// <summary>
        /// CallerMemberName fills the argument at compile time with the name of the calling member;
        /// it is empty only if a caller passes one explicitly.
        /// </summary>
        string Prefix([CallerMemberName] string _callerName = "")
        {
            return _callerName;
        }
    }
}
