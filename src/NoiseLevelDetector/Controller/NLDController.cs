/*
 * Exposes the noise level detector API to clients. Each method logs entry and exit and turns its
 * outcome into a CALRINO_NLDAPI_STATUS; the threshold and periodic-report methods also catch
 * exceptions and report them as generic failures. Threshold requests arrive as native buffers.
 * They are read into managed lists and validated and filtered by the config controller. The result
 * goes to RegisterConfig or the base class's UnregisterConfig, and per-threshold results are
 * written back into the caller's buffer. RegisterConfig registers unknown clients on the fly,
 * stores their detection config in the client manager, and then either reconfigures the module or
 * requests an initial report.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using MiteRia.Feature.ClientLayer.Control;
using MiteRia.Feature.ModuleLayer;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.ClientManager;
using MiteRia.NoiseLevelDetector.Configuration;
using MiteRia.NoiseLevelDetector.NLDControl;
using MiteRia.NoiseLevelDetector.NLDSensorManagement;

namespace MiteRia.NoiseLevelDetector.Controller
{
    /// <summary>
    /// The type arguments bind the base template to ulong client keys, NLDClientReportEx reports
    /// and NLDConfig configs. m_clientManager, m_configController, m_mask and m_syncLock used below
    /// are not declared here and come from that base.
    /// </summary>
    public class NLDController : FeatureControllerTemplate<UInt64, NLDClientReportEx, NLDConfig>, INLDController
    {
        /// <summary>
        /// Hands the three collaborators and the NLD log component mask to the base class. The
        /// casts to INLDClientManager and INLDConfigController further down rely on the instances
        /// passed here implementing those interfaces; otherwise they throw InvalidCastException.
        /// </summary>
        public NLDController(INLDClientManager _clientManager, IModuleController<NLDConfig> _moduleConfigurator, INLDConfigController _configController)
            : base(_clientManager, _moduleConfigurator, _configController, ServiceLogComponentsMask.NLD)
        {

        }

        public CALRINO_NLDAPI_STATUS GetNLDNotification(ulong _clientKey, ref NLDClientReport _report)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);
            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;

            NLDClientReportEx tmpReport = new NLDClientReportEx();
            // The caller's _report is overwritten only when GetReport succeeds, so on failure it
            // keeps whatever the caller passed in.
            if(GetReport(_clientKey, ref tmpReport))
            {
                _report = tmpReport.Report;
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }
            else
            {
                // if we don't have a previous report and notification was canceled/got timeout, return that the operation was cancelled
                AudioServiceLogger.Instance.LogInfoMessage(String.Format("Report for client[{0}] not retrieved.", _clientKey), m_mask);
                // Any false from GetReport, whatever its cause, maps to OPERATION_CANCELLED, so
                // the GENERIC_FAILURE set above is never returned by this method.
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_CANCELLED;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);

            return status;
        }

        public CALRINO_NLDAPI_STATUS CancelGetNLDNotification(ulong _clientKey)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);
            // Stays GENERIC_FAILURE whenever CancelReportQuery returns false.
            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;

            // cancel event for client if it was waiting for NLD data
            if(m_clientManager.CancelReportQuery(_clientKey))
            {
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);

            return status;
        }

        public CALRINO_NLDAPI_STATUS RegisterNLDThresholds(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);

            // Starts as success and is downgraded by a validation, registration or marshalling
            // failure; the results buffer is written back only if it is still success at the end.
            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            try
            {
                // The caller's results buffer is read into a managed copy, which ValidateAndFilter
                // fills in through its ref parameter.
                NoiseLevelDetectorResultsList resultList = Marshal.PtrToStructure<NoiseLevelDetectorResultsList>(_results);

                var thresholdsList = ConvertToList(_nldThresholds);
                NLDConfig conf;

                // whether the requested config is valid or not, and if it is, only filter out the valid thresholds and filled in results array
                if (((INLDConfigController)m_configController).ValidateAndFilter(_clientKey, thresholdsList, ref resultList, out conf))
                {
                    // send the registration request to codec only with the valid thresholds
                    if (!RegisterConfig(_clientKey, conf))
                    {
                        // Registration can fail either because the client could not be registered
                        // or because the client manager rejected the filtered config.
                        AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] failed to register thresholds.", _clientKey), m_mask);
                        status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                    }
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] requested config is invalid.", _clientKey), m_mask);
                    status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }

                if (status == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                {
                    // Passing false for fDeleteOld means nothing the buffer previously referenced
                    // is freed before the copy is written. On any failure this line is skipped and
                    // the caller's buffer stays as it was.
                    Marshal.StructureToPtr<NoiseLevelDetectorResultsList>(resultList, _results, false);
                }
            }
            catch (Exception ex)
            {
                // Covers marshalling errors on either pointer as well as exceptions thrown by the
                // config controller or client manager.
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("[{0}] Exception: {1}", _clientKey, ex), m_mask);
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);
            return status;
        }

        public CALRINO_NLDAPI_STATUS UnregisterNLDThresholds(ulong _clientKey, IntPtr _nldThresholds, IntPtr _results)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);

            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            try
            {
                var idsList = ConvertToList(_nldThresholds);

                // prefill the response with default values
                NoiseLevelDetectorResultsList respList = Marshal.PtrToStructure<NoiseLevelDetectorResultsList>(_results);
                // resultsCount mirrors the number of requested ids before any validation; for
                // example, 3 ids give resultsCount 3.
                respList.resultsCount = (uint)idsList.Count;

                bool isRegistered = m_clientManager.IsRegistered(_clientKey);

                // An unknown client gets CLIENT_NOT_FOUND in every slot while status stays
                // SUCCESS. These results are therefore still copied back below, and the call
                // itself reports success.
                if(!isRegistered)
                {
                    for(int i = 0;i < idsList.Count;++i)
                    {
                        if(!isRegistered)
                        {
                            respList.resultsList[i] = NLDConfigureStatus.CLIENT_NOT_FOUND;
                        }
                    }
                }
                else
                {            
                    NLDConfig conf;

                    // Fills respList and builds conf from only the ids that pass validation for
                    // this client.
                    if (((INLDConfigController)m_configController).UnregisterValidateAndFilter(_clientKey, idsList, ref respList, out conf))
                    {
                        // send the unregister request to codec only with the valid thresholds
                        if (!UnregisterConfig(_clientKey, conf))
                        {
                            AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] failed to unregister.", _clientKey), m_mask);
                            status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                        }
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] requested config is invalid.", _clientKey), m_mask);
                        status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                    }
                }

                // Reached with SUCCESS both for the unknown-client path and for a successful
                // unregister.
                if (status == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                {
                    Marshal.StructureToPtr<NoiseLevelDetectorResultsList>(respList, _results, false);
                }
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("[{0}] Exception: {1}", _clientKey, ex), m_mask);
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);

            return status;
        }

        public CALRINO_NLDAPI_STATUS GetRegisteredNLDThresholds(IntPtr _nldThresholds)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Entry.", m_mask);

            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            // Created outside the try block so the exit log can still print it after an exception.
            NoiseLevelDetectorThresholdsList thresholdsStruct = new NoiseLevelDetectorThresholdsList();

            try
            {
                // Reads the config held by the config controller, not any single client's config.
                NLDConfig masterConfig = m_configController.GetConfig();

                thresholdsStruct.thresholdsCount = (uint)masterConfig.Thresholds.Count;
                // The array has a fixed 10 slots. With more than 10 thresholds the copy loop
                // throws, and the catch reports GENERIC_FAILURE without writing the buffer.
                thresholdsStruct.thresholdsList = new NoiseLevelDetectorThreshold[10];

                // With zero thresholds the count is 0 and the slots keep the array's default
                // elements.
                if(thresholdsStruct.thresholdsCount != 0)
                {
                    for (int i = 0; i < masterConfig.Thresholds.Count; ++i)
                    {
                        thresholdsStruct.thresholdsList[i] = masterConfig.Thresholds.ElementAt(i);
                    }

                    // Pads the unused slots; for example, 3 thresholds fill slots 0 to 2, and
                    // slots 3 to 9 get new empty thresholds.
                    for (int i = masterConfig.Thresholds.Count; i < 10; ++i)
                    {
                        thresholdsStruct.thresholdsList[i] = new NoiseLevelDetectorThreshold();
                    }
                }

                Marshal.StructureToPtr<NoiseLevelDetectorThresholdsList>(thresholdsStruct, _nldThresholds, false);
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("Exception: {0}", ex), m_mask);
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            // Prints all 10 slots, or null if the exception happened before the array was
            // assigned.
            AudioServiceLogger.Instance.LogInfoMessage(String.Format(" Exit, status: {0}, thresholds:", status) + " " + (thresholdsStruct.thresholdsList != null ? String.Join(", ", thresholdsStruct.thresholdsList) : "null") + ".", m_mask);

            return status;
        }

        public CALRINO_NLDAPI_STATUS DisconnectNLDClient(ulong _clientKey)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);
            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            // Disconnecting an unknown client calls nothing and reports OPERATION_ALREADY_DONE
            // rather than a failure.
            if(m_clientManager.IsRegistered(_clientKey))
            {
                DisconnectClient(_clientKey);
            }
            else
            {
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_OPERATION_ALREADY_DONE;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);

            return status;
        }

        public CALRINO_NLDAPI_STATUS RegisterForPeriodicReports(ulong _clientKey)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);

            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            try
            {
                NLDConfig conf = new NLDConfig();

                // The config carries only the interval notification mask and no thresholds.
                // RegisterConfig registers the client first if needed, so this can be a client's
                // first call.
                conf.SetNotificationMask(NLDNotificationMask.NOTIFY_WITH_INTERVAL_MASK);

                if (!RegisterConfig(_clientKey, conf))
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] failed to register for periodic reports.", _clientKey), m_mask);
                    status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("[{0}] Exception: {1}", _clientKey, ex), m_mask);
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);

            return status;
        }

        public CALRINO_NLDAPI_STATUS UnregisterPeriodicReports(ulong _clientKey)
        {
            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Entry, client[{0}].", _clientKey), m_mask);

            CALRINO_NLDAPI_STATUS status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;
            try
            {
                NLDConfig conf = new NLDConfig();

                // UnregisterConfig is handed the same interval-only config that
                // RegisterForPeriodicReports registers.
                conf.SetNotificationMask(NLDNotificationMask.NOTIFY_WITH_INTERVAL_MASK);

                if (!UnregisterConfig(_clientKey, conf))
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] failed to unregister from periodic reports.", _clientKey), m_mask);
                    status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogErrorMessage(String.Format("[{0}] Exception: {1}", _clientKey, ex), m_mask);
                status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
            }

            AudioServiceLogger.Instance.LogInfoMessage(String.Format("Exit, client[{0}] status: {1}.", _clientKey, status), m_mask);

            return status;
        }

        // First 4 bytes from the pointer represent the number of items, the rest is the array itself
        private System.Collections.Generic.List<NoiseLevelDetectorThreshold> ConvertToList(IntPtr _nldThresholds)
        {
            // Only thresholdsCount is taken from this read. The elements are then read one by one
            // with that count, starting Marshal.SizeOf<uint>() bytes, i.e. 4 bytes, past the
            // pointer.
            NoiseLevelDetectorThresholdsList listObj = Marshal.PtrToStructure<NoiseLevelDetectorThresholdsList>(_nldThresholds);
            return Misc.Marshalling.IntPtrConversion.PtrToListOfStructures<NoiseLevelDetectorThreshold>(IntPtr.Add(_nldThresholds, Marshal.SizeOf<uint>()), listObj.thresholdsCount);
        }

        public override Boolean RegisterConfig(ulong _clientId, NLDConfig _config)
        {
            // Serializes the register, store and configure sequence against any other code that
            // takes m_syncLock.
            lock (m_syncLock)
            {
                Boolean result = false;
                Boolean newlyRegistered = false;

                Boolean clientRegistered = m_clientManager.IsRegistered(_clientId);

                if(!clientRegistered)
                {
                    // newlyRegistered is true only when this call created the registration; it
                    // later decides whether an initial report is simulated.
                    clientRegistered = newlyRegistered = m_clientManager.RegisterClient(_clientId);
                }

                if (!clientRegistered)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Client[{0}] failed to register.", _clientId), m_mask);
                    // Returns false without touching any detection config.
                    return result;
                }

                result = m_clientManager.RegisterDetectionConfig(_clientId, _config);

                if (result)
                {
                    // Configure takes precedence: when the config changed, the module is
                    // rewritten, and a new client gets no simulated report in that case.
                    if(m_configController.HasConfigChanged())
                    {
                        // configuration has changed, write it to module
                        Configure();
                    }
                    else if(newlyRegistered)
                    {
                        // for a newly registered client, request the current value from the codec
                        ((INLDClientManager)m_clientManager).SimulateInitialReport();
                    }
                }

                return result;
            }
        }
    }
}
