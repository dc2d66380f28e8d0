/*
 * Runs Aca2 sound detection through a detector RPC proxy. Initialize checks that the detector list
 * includes the Aca2 module. StartAca2SoundDetect registers for notifications and then instantiates
 * the module. GetAca2NotificationAsync waits for one notification and unpacks its raw payload into
 * a report header and an array of results. StopAca2SoundDetect, CancelAca2NotificationAsync and
 * DisconnectAca2Client undo those steps. Every detector call passes the shared Aca2Constants app
 * ID and module GUID. Detector statuses map to ACA statuses: success stays success, an
 * unregistered callback while waiting becomes cancelled, and anything else becomes generic
 * failure.
 */
using MiteRia.Detector;
using MiteRia.Detector.RPC;
using MiteRia.GeneralInterfaces;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.DataTypes;
using System.Runtime.InteropServices;

namespace MiteRia.Aca2
{
    public enum Aca2VersionType : uint
    {
        PocAca2Version,
        ProductionAca2Version,
    }
}

namespace MiteRia.Aca2.Aca2Controlling
{
    public class POCAca2Controller :  IAca2Controller, IDisposable
    {
        /// <summary>
        /// Injected at construction; every detector operation in this class goes through this
        /// proxy.
        /// </summary>
        IRpcDetectorProxy m_rpcDetectorProxy;

        /// <summary>
        /// Fixed scene list handed out by GetAca2Capabilities; the detector is never asked for
        /// scenes.
        /// </summary>
        private List<Guid> HardcodedScenesSupport { get; } = new List<Guid> { new Guid("751C4566-AA12-4BF7-AB1F-DDA143ECEBF9"),
                                                                     new Guid("2B7FB466-E43E-49FF-BA7E-59C4748E35E0"),
                                                                     new Guid("217F4942-DA46-432B-AEA0-1ECDA616A95E")};

        /// <summary>
        /// Fixed event list handed out by GetAca2Capabilities alongside the scenes.
        /// </summary>
        private List<Guid> HardcodedEventsSupport { get; } = new List<Guid> { new Guid("C9C9A6D2-3307-467B-9E08-BBC3FEEE95B3"),
                                                                     new Guid("AF8A2B79-4B3A-4AF0-A5F5-E06980F1D959") };

        public POCAca2Controller(IRpcDetectorProxy _rpcDetectorProxy)
        {
            m_rpcDetectorProxy = _rpcDetectorProxy;
        }

        /// <summary>
        /// Returns true only when the proxy call succeeds and its list contains the Aca2 module
        /// GUID. A failed call is logged and yields false without checking the list.
        /// </summary>
        public bool Initialize()
        {
            bool found = false;
            AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Looking for support for Aca2 detector: {0}", Aca2Constants.AcaModuleGuid), Logger.ServiceLogComponentsMask.AudioService);

            Guid[] supported_uuids = new Guid[] { };
            uint guidCount = 0;

            // The proxy fills both refs; only the array is used in the membership test below.
            CALRINO_DETECTORAPI_STATUS status = m_rpcDetectorProxy.GetSupportedDetectors(ref guidCount, ref supported_uuids);
            if (status != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Could not get supported detectors list, status: {0}", status), ServiceLogComponentsMask.AudioService);
                return found;
            }

            if (supported_uuids.Contains(Aca2Constants.AcaModuleGuid))
            {
                found = true;
                AudioServiceLogger.Instance.LogInfoMessage("Found Aca2 support.", Logger.ServiceLogComponentsMask.AudioService);
            }
            else { AudioServiceLogger.Instance.LogWarningMessage("Aca2 is not supported.", Logger.ServiceLogComponentsMask.AudioService); }

            return found;
        }

        // Get All available ACA scenes & events
        public virtual CALRINO_ACAAPI_STATUS GetAca2Capabilities(ref List<Guid> _acaSceneList, ref List<Guid> _acaEventList)
        {
            // These are the same list instances this object holds. A caller that edits them
            // changes what later calls return.
            _acaSceneList = HardcodedScenesSupport;
            _acaEventList = HardcodedEventsSupport;

            return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS;
        }

        // Wait for notification from Detector Engine
        public CALRINO_ACAAPI_STATUS GetAca2NotificationAsync(ref AcaDetectorReportsHeader _report, ref AcaDetectorResult[] _resultList)
        {
            Calrino_Detector_Engine_Status detectorEngineStatus = new Calrino_Detector_Engine_Status();
            Guid detectorId = Guid.Empty;

            CALRINO_DETECTORAPI_STATUS status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
            // Waits on the proxy for the next notification for this app ID. detectorId and
            // detectorEngineStatus come back filled with the detector that fired and its payload
            // with its size.
            status = m_rpcDetectorProxy.GetNotificationDataAsync(Aca2Constants.AppID, ref detectorId, ref detectorEngineStatus);
            // An unregistered callback is treated as a cancelled wait rather than an error, so the
            // caller gets a distinct cancelled status.
            if (status == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_CALLBACK_UNREGISTERED)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Aca2 Wait for notification data call cancelled , status: {0}", status), Logger.ServiceLogComponentsMask.AudioService);
                return CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_OPERATION_CANCELLED;
            }

            // Other failures are only logged here. Parsing below still runs, and the final return
            // maps the failure to generic failure.
            if (status != CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Aca2 Wait for notification data call failed , status: {0}", status), Logger.ServiceLogComponentsMask.AudioService);
            }

            // Notifications from other detectors are skipped. _report and _resultList stay as
            // passed in, and the result depends only on the wait status.
            if (detectorId != Aca2Constants.AcaModuleGuid)
            {
                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("{0} Ommiting notification for another detector: {1}",
                    nameof(POCAca2Controller), detectorId), Logger.ServiceLogComponentsMask.AudioService);
            }
            else
            {
                try
                {
                    // The payload must be strictly larger than the header, so a payload holding
                    // only a header is rejected too. Setting status to failure makes the method
                    // return generic failure.
                    if (detectorEngineStatus.PayloadSize <= Marshal.SizeOf(_report))
                    {
                        status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                        AudioServiceLogger.Instance.LogErrorMessage(string.Format("Detector status payload is too small for header, expected: {0}," +
                            $" actual {detectorEngineStatus.PayloadSize}.", Marshal.SizeOf(_report)), Logger.ServiceLogComponentsMask.AudioService);
                    }
                    else
                    {
                        // Turns the payload into a raw address; offset then acts as a read cursor
                        // moving through the buffer.
                        PtrToMemorySafeHandle<byte[]> payloadPointer = new PtrToMemorySafeHandle<byte[]>(detectorEngineStatus.Payload);
                        IntPtr offset = payloadPointer.DangerousGetHandle();

                        AcaDetectorReportsHeader reportHeader = new AcaDetectorReportsHeader();
                        reportHeader = (AcaDetectorReportsHeader)Marshal.PtrToStructure(offset, typeof(AcaDetectorReportsHeader));
                        AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Received Aca2 reports header: {0}.",
                            reportHeader), Logger.ServiceLogComponentsMask.AudioService);

                        // Moves the cursor past the header so it points at the first result
                        // struct.
                        offset += Marshal.SizeOf(reportHeader);
                        // This is the minimum size for the header plus AcaResultCount results. For
                        // example, with a 16-byte header, 24-byte results and a count of 3, the
                        // payload needs 16 + 24 * 3 = 88 bytes.
                        var expectedByteLength = Marshal.SizeOf(reportHeader) + Marshal.SizeOf<AcaDetectorResult>() * reportHeader.AcaResultCount;
                        if (detectorEngineStatus.PayloadSize < expectedByteLength)
                        {
                            status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                            AudioServiceLogger.Instance.LogErrorMessage(string.Format("Detector status payload is too small expected : {0}," +
                                $" actual {detectorEngineStatus.PayloadSize}.", expectedByteLength), Logger.ServiceLogComponentsMask.AudioService);
                        }
                        else
                        {
                            List<AcaDetectorResult> acaresultlist = new List<AcaDetectorResult>();

                            // Each result is copied out of unmanaged memory in order. The cursor
                            // advances by one struct size per result, so reads stay within the
                            // length checked above.
                            for (byte i = 0; i < reportHeader.AcaResultCount; i++)
                            {
                                AcaDetectorResult res = new AcaDetectorResult();
                                res = (AcaDetectorResult)Marshal.PtrToStructure(offset, typeof(AcaDetectorResult));
                                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Parsed Aca2 result {0}: {1}.", i, res), Logger.ServiceLogComponentsMask.AudioService);

                                acaresultlist.Add(res);
                                offset += Marshal.SizeOf(res);
                            }

                            // Outputs are assigned only after every result is parsed. A failed
                            // size check or an exception mid-loop therefore leaves the caller's
                            // values unchanged.
                            _report = reportHeader;
                            _resultList = acaresultlist.ToArray();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Marshaling exceptions are logged with the current status and not rethrown.
                    AudioServiceLogger.Instance.LogErrorMessage(string.Format("Aca2 Wait for notification data call failed , status: {0}, inner msg: {1}", status, ex), Logger.ServiceLogComponentsMask.AudioService);
                }
            }

            // Both payload size failures above set status to failure, so they surface here as
            // generic failure.
            return (status == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS) ? CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS : CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Cancel notification wait from Detector Engine
        public CALRINO_ACAAPI_STATUS CancelAca2NotificationAsync()
        {
            // Asks the proxy to end a pending wait for this app ID; any non-success detector
            // status becomes generic failure.
            return m_rpcDetectorProxy.CancelGetNotificationDataAsync(Aca2Constants.AppID) == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS ?
                CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS : CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Start accepting ACA events
        public virtual CALRINO_ACAAPI_STATUS StartAca2SoundDetect(List<Guid> _acaSceneList, List<Guid> _acaEventList)
        {
            // Instantiation is attempted only after registration succeeds. The status of the first
            // failing step decides the returned result.
            CALRINO_DETECTORAPI_STATUS status = m_rpcDetectorProxy.RegisterForDetectorNotifications(Aca2Constants.AppID, Aca2Constants.AcaModuleGuid);
            if (status == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS)
            {
                status = m_rpcDetectorProxy.InstantiateDetector(Aca2Constants.AppID, Aca2Constants.AcaModuleGuid);
            }
            return (status == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS) ? CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS : CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Stop accepting ACA events
        public CALRINO_ACAAPI_STATUS StopAca2SoundDetect()
        {
            // Deinstantiates the Aca2 module for this app ID and collapses the detector status to
            // success or generic failure.
            return m_rpcDetectorProxy.DeinstantiateDetector(Aca2Constants.AppID, Aca2Constants.AcaModuleGuid) == CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS ?
                CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS : CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_GENERIC_FAILURE;
        }

        // Call on detector api disconnect
        public CALRINO_ACAAPI_STATUS DisconnectAca2Client()
        {
            // Stops detection first and then cancels any pending wait. The cancel still runs when
            // the stop fails.
            CALRINO_ACAAPI_STATUS status = StopAca2SoundDetect();
            if (status != CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format($"Failed to {nameof(StopAca2SoundDetect)}: {status}"), Logger.ServiceLogComponentsMask.AudioService);
            }

            CALRINO_ACAAPI_STATUS cancel_status = CancelAca2NotificationAsync();
            if(cancel_status != CALRINO_ACAAPI_STATUS.CALRINO_ACAAPI_STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format($"Failed to {nameof(CancelAca2NotificationAsync)}: {cancel_status}"), Logger.ServiceLogComponentsMask.AudioService);
                // When both steps fail, the cancel status is returned. When only the stop fails,
                // its status is returned.
                status = cancel_status;
            }

            return status;
        }

        public void Dispose()
        {
        }

        protected void Dispose(bool _disposing)
        {
        }
    }
}
