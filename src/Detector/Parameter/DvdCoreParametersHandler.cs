/*
 * Gets the set of supported detector GUIDs by asking the injected parameter handler for parameter
 * 0 of the DVD module. It then cuts the returned byte buffer into 16-byte GUIDs. The handler does
 * the actual fetch, and this class only checks the size and decodes the bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static MiteRia.DetectionVerification.DvdTypes;
using MiteRia.Logger;

namespace MiteRia.Detector.Parameter
{
    public class DvdCoreParametersHandler : ICoreParametersHandler
    {
        private IDetectorParameterHandler m_dvdDllModuleParameterHandler;

        public DvdCoreParametersHandler(IDetectorParameterHandler _dvdDllModuleParameterHandler)
        {
            m_dvdDllModuleParameterHandler = _dvdDllModuleParameterHandler;
        }

        public CALRINO_DETECTORAPI_STATUS GetSupportedDetectors(ref List<Guid> _supportedDetectors)
        {
            Byte[] parameterValue = new Byte[0];

            // The buffer starts empty and is replaced or filled through the ref argument by the
            // handler.
            var status = m_dvdDllModuleParameterHandler.GetParameter(DvdConstants.DvdId, 0u, ref parameterValue, DetectorModuleType.DetectorModuleTypeDvd);

            if (CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_SUCCESS == status )
            {
                // The length must be a whole multiple of the GUID size of 16. For example, 48
                // bytes yields three GUIDs, while 40 bytes fails and appends nothing. An empty
                // buffer passes, adds nothing and returns success.
                if ((parameterValue.Length % Marshal.SizeOf(typeof(Guid))) == 0)
                {
                    for (var readedIndex = 0; readedIndex < parameterValue.Length; readedIndex += Marshal.SizeOf(typeof(Guid)))
                    {
                        // GUIDs are appended to the caller's list, and the list is never cleared
                        // first.
                        _supportedDetectors.Add(new Guid(parameterValue.Skip(readedIndex).Take(Marshal.SizeOf(typeof(Guid))).ToArray()));
                    }
                }
                else
                {
                    status = CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_STATUS_GENERIC_FAILURE;
                    AudioServiceLogger.Instance.LogErrorMessage(string.Format("Parameter data size: {0}, does not multiply Guid structure size.", parameterValue.Length), ServiceLogComponentsMask.Detector);
                }
            }
            else
            {
                // A handler failure is logged and its status is returned unchanged.
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Call failed status: {0}.", status), ServiceLogComponentsMask.Detector);
            }

            return status;
        }
    }
}
