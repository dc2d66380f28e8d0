/*
 * Adapts detector API calls arriving through the RPC server wrapper onto a detector controller.
 * Most operations follow one pattern: log entry with the arguments, call the controller inside a
 * try block, turn any exception into a generic-failure status with an error log, then log the exit
 * and return the status. Results travel back to the caller through ref parameters. Byte-array
 * parameter values are shortened for logging by ParameterDataToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MiteRia.Logger;

namespace MiteRia.Detector.RPC
{
    public class RpcDetectorProxy : DetectorProxyBase
    {
        /// <summary>
        /// Target of the forwarded calls; the proxy adds logging and exception-to-status mapping
        /// around each one.
        /// </summary>
        private IDetectorController m_detectorController;

        public RpcDetectorProxy(IDetectorController _detectorController, IRpcServerDetectorWrapper _rpcServerDetectorWrapper)
            : base(_rpcServerDetectorWrapper)
        {
            m_detectorController = _detectorController;
        }

        /// <summary>
        /// Logs before and after the base class's InitializeDelegates; if that call throws, the
        /// success message is not logged.
        /// </summary>
        public override void Init()
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Initializing detector proxy.",
                ServiceLogComponentsMask.AudioService);
            InitializeDelegates();
            AudioServiceLogger.Instance.LogVerboseMessage("Detector proxy successfully initialized.",
                ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Reports a fixed version of 1.0 and always returns success without calling the
        /// controller.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetApiVersion(ref uint _major, ref uint _minor)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            _major = 1;
            _minor = 0;

            AudioServiceLogger.Instance.LogInfoMessage(
                "Exit. Status: " + status + ", "
                + "Major " + _major + "  "
                + "minor " + _minor,
                ServiceLogComponentsMask.AudioService);

            return status;
        }
        public override CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(
            ref uint _detectorsCount,
            ref Guid[] _supportedDetectorsArray)
        {
            // The array is reset to empty first, so the caller and the exit log see an empty list
            // when the controller fails or throws. The count is written only on success; otherwise
            // it keeps the value the caller passed in.
            _supportedDetectorsArray = new Guid[0];

            AudioServiceLogger.Instance.LogInfoMessage("Entry.", ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                List<Guid> detectors = new List<Guid>();
                // The controller fills the list by ref. A non-success status is passed through to
                // the caller unchanged.
                status = m_detectorController.GetSupportedDetectors(ref detectors);
                if (status == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                {
                    // Count and array come from the same list, so with three detectors the caller
                    // gets 3 and a three-element array.
                    _detectorsCount = (uint)detectors.Count;
                    _supportedDetectorsArray = detectors.ToArray();
                }
            }
            catch (Exception exc)
            {
                // Any exception from the controller becomes generic failure, and the error log
                // records the full exception text.
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                    ServiceLogComponentsMask.AudioService);
            }

            // string.Join prints the ids separated by ", ". After a failure it prints nothing
            // after "Ids: " because the array is empty.
            AudioServiceLogger.Instance.LogInfoMessage(" Exit. Status: " + status + ", "
                + "detectors count: " + _detectorsCount + ", "
                + "Ids: " + string.Join(", ", _supportedDetectorsArray),
                ServiceLogComponentsMask.AudioService);

            return status;
        }

        /// <summary>
        /// The controller call returns no status here, so the result is success unless it throws.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS RegisterForDetectorNotifications(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage(" Entry. "
                + "App id: " + _appId + ", "
                + "detector id: " + _detectorId,
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                m_detectorController.RegisterForDetectorNotifications(_appId, _detectorId);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status,
                ServiceLogComponentsMask.AudioService);
            return status;
        }

        /// <summary>
        /// Same handling as RegisterForDetectorNotifications: success unless the controller throws.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS UnregisterForDetectorNotifications(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage(" Entry. "
                + "App id: " + _appId + ", "
                + "detector id: " + _detectorId,
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                m_detectorController.UnregisterForDetectorNotifications(_appId, _detectorId);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status,
                ServiceLogComponentsMask.AudioService);
            return status;
        }

        /// <summary>
        /// The work is a direct call to the controller's WaitForNotificationData for this app. The
        /// detector id and engine status come back through the ref parameters, and the controller's
        /// status is returned.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetNotificationDataAsync(
            Guid _appId,
            ref Guid _detectorId,
            ref Calrino_Detector_Engine_Status _detectorEngineStatus)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry. "
                + "App id: " + _appId,
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                status = m_detectorController.WaitForNotificationData(_appId, ref _detectorId, ref _detectorEngineStatus);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            // If the controller threw, the logged id and engine status are whatever the ref
            // parameters held on entry.
            AudioServiceLogger.Instance.LogInfoMessage("Exit. "
                + "Detector id: " + _detectorId + ", "
                + "detector engine status: " + _detectorEngineStatus,
                ServiceLogComponentsMask.AudioService);

            return status;
        }
        /// <summary>
        /// Cancels this application's pending wait through the controller and passes its status
        /// back.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS CancelGetNotificationDataAsync(Guid _appId)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry app id: " + _appId,
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                status = m_detectorController.CancelWaitForNotificationData(_appId);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status,
                ServiceLogComponentsMask.AudioService);

            return status;
        }

        /// <summary>
        /// The controller fills a local buffer, and the caller's buffer and size are overwritten
        /// only after a status has been returned.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS GetParameter(Guid _detectorId, DetectorModuleType _targetModuleType,
            uint _paramId, ref uint _paramSize, ref byte[] _paramValue)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry. "
                + "Detector id: " + _detectorId + ", "
                + "detector module type: " + _targetModuleType + ", "
                + "parameter id: " + _paramId + ",",
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                byte[] value = new byte[0];
                status = m_detectorController.GetParameter(_detectorId, _targetModuleType, _paramId, ref value);

                // On success the size comes from the returned array, so a 4-byte value gives
                // _paramSize 4. On a non-success status both are reset to size 0 and an empty
                // array, so a failure status comes with no data.
                if (status == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
                {
                    _paramValue = value;
                    _paramSize = (uint)_paramValue.Length;
                }
                else
                {
                    _paramSize = 0;
                    _paramValue = new byte[_paramSize];
                }
            }
            catch (Exception exc)
            {
                // If the controller throws, the ref parameters are left as the caller passed them.
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status + ", "
                + "parameter size: " + _paramSize + ", "
                + "parameter value: " + "0x" + ParameterDataToString(_paramValue),
                ServiceLogComponentsMask.AudioService);

            return status;
        }


        public override CALRINO_DETECTORAPI_STATUS SetParameter(Guid _detectorId, DetectorModuleType _targetModuleType,
            uint _paramId, uint _paramSize, IntPtr _paramValue)
        {
            // The native buffer is copied into a managed array of _paramSize bytes before logging
            // and before the controller call. This copy runs outside the try block, so an
            // exception from Marshal.Copy leaves the method instead of becoming a status.
            byte[] paramValue = new byte[_paramSize];
            Marshal.Copy(_paramValue, paramValue, 0, (int)_paramSize);
            AudioServiceLogger.Instance.LogInfoMessage("Entry. "
                + "Detector id: " + _detectorId + ", "
                + "detector module type: " + _targetModuleType + ", "
                + "parameter id: " + _paramId + ", "
                + "parameter size: " + _paramSize + ", "
                + "parameter value: " + "0x" + ParameterDataToString(paramValue),
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                // The controller receives the managed copy, not the pointer.
                status = m_detectorController.SetParameter(_detectorId, _targetModuleType, _paramId, paramValue);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status,
                ServiceLogComponentsMask.AudioService);

            return status;
        }

        /// <summary>
        /// Creates a detector instance for the given app through the controller. The controller's
        /// status is passed back, or generic failure if the call throws.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS InstantiateDetector(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry "
                + "app id: " + _appId + ", "
                + "detector id: " + _detectorId,
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;

            try
            {
                status = m_detectorController.InstantiateDetector(_appId, _detectorId);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status,
                 ServiceLogComponentsMask.AudioService);
            return status;
        }

        /// <summary>
        /// Counterpart of InstantiateDetector, with the same status handling.
        /// </summary>
        public override CALRINO_DETECTORAPI_STATUS DeinstantiateDetector(Guid _appId, Guid _detectorId)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry "
                + "app id: " + _appId + ", "
                + "detector id: " + _detectorId,
                ServiceLogComponentsMask.AudioService);

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS;
            try
            {
                status = m_detectorController.DeinstantiateDetector(_appId, _detectorId);
            }
            catch (Exception exc)
            {
                status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;

                AudioServiceLogger.Instance.LogErrorMessage("Exception msg: " + exc,
                                                  ServiceLogComponentsMask.AudioService);
            }

            AudioServiceLogger.Instance.LogInfoMessage("Exit. Status: " + status,
                ServiceLogComponentsMask.AudioService);
            return status;
        }

        /// <summary>
        /// Formats bytes as comma-separated decimal values for the logs and keeps long arrays
        /// short.
        /// </summary>
        private string ParameterDataToString(byte[] _parameterValue)
        {
            string outputString = string.Empty;
            int paramLimit = 32;

            // An empty array prints a label instead of an empty string.
            if (_parameterValue.Length == 0)
            {
                outputString = "Empty array";
            }
            else if (_parameterValue.Length >= paramLimit)
            {
                // Arrays of 32 bytes or more show the first 16 and the last 16 values around
                // "[...]". A 40-byte array prints bytes 0–15, then [...], then bytes 24–39. A
                // 32-byte array prints every byte, with the marker between the two halves.
                int halfOfLimit = paramLimit / 2;
                StringBuilder valueBuilder = new StringBuilder();
                valueBuilder.Append(string.Join(",", _parameterValue.Take(halfOfLimit)));
                valueBuilder.Append("[...]");
                // Skip(Length - 16) starts at the last 16 bytes, and Take(16) then keeps all of
                // them.
                valueBuilder.Append(string.Join(",", _parameterValue.Skip(_parameterValue.Length - halfOfLimit).Take(halfOfLimit)));
                outputString = valueBuilder.ToString();
            }
            else
            {
                // Arrays of 1 to 31 bytes are printed in full.
                outputString = string.Join(",", _parameterValue);
            }

            return outputString;
        }
    }
}
