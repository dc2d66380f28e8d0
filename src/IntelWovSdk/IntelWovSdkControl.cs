/*
 * Builds an LPE data blob through the wake-on-voice SDK. It loads the acoustic model and
 * constraints files into SDK attributes, opens a session and loads each assistant model into it,
 * then asks the SDK for the data size and fills a buffer of that size. Each failure is logged and
 * yields a non-OK status: the SDK's own code where an SDK call failed, otherwise unknown error.
 * After the try/catch, a nonzero session id is destroyed before the status is returned.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace MiteRia.IntelWovSdk
{
    public class IntelWovSdkControl : IIntelWovSdkControl
    {
        public IntelWovSdkControl(IIntelWovSdk _sdk = null)
        {
            // With no argument, a default IntelWovSdk is created; any other IIntelWovSdk passed in
            // is used instead.
            m_sdk = _sdk ?? new IntelWovSdk();
        }

        public MiteRia.DataTypes.IntelWovSdkStatus PrepareLpePackage(string _acousticModelPath, string _constraintsFilePath, IEnumerable<string> _assistantsModels, out byte[] _blob)
        {
            IntelWovSdkStatus status = (IntelWovSdkStatus.INTELWOVSDK_STATUS_OK);
            // The out parameter is set on every path. After a failure past the allocation it may
            // hold a buffer of the reported size, so callers should check the returned status
            // rather than the blob length.
            _blob = new byte[0];

            // Zero means no session exists, and the cleanup below only destroys a nonzero id.
            UInt32 session = 0;

            try
            {
                // File.ReadAllBytes throws on a missing or unreadable path, and the catch then
                // reports unknown error because status still holds OK.
                status = m_sdk.SetBinAttribute(IntelWovSdkConfigBinAttribute.INTELWOVSDK_ATTRIBUTEBIN_KPD_AM, File.ReadAllBytes(_acousticModelPath));
                if (status != IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to set acoustic model bin attribute: " +  _acousticModelPath, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    // This return, and the two below it, leave before the catch and the session
                    // cleanup, handing the SDK's status straight back.
                    return status;
                }

                status = m_sdk.SetAttribute(IntelWovSdkConfigAttribute.INTELWOVSDK_ATTRIBUTE_LPE_CONSTRAINTS, File.ReadAllBytes(_constraintsFilePath));
                if (status != IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to set lpe constraints attribute: " + _constraintsFilePath, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    return status;
                }

                status = m_sdk.InitSession(ref session);
                if (status != IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to initialize wov sdk session.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    return status;
                }
                 
                foreach (var assistantModel in _assistantsModels)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("IntelWovSdk - SetModel: " + assistantModel, ServiceLogComponentsMask.AudioService);
                    status = m_sdk.SetModel(session, File.ReadAllBytes(assistantModel));
                    if (status != IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                    {
                        // Exceptions from here on reach the catch with status already non-OK, so
                        // the SDK's code is what gets returned.
                        throw new Exception("Failed to set model: " + assistantModel);
                    }
                }

                UInt32 lpeDataSize = 0;
                status = m_sdk.GetLpeDataSize(session, ref lpeDataSize);
                if (status != IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                {
                    throw new Exception("Failed to get lpe data size.");
                }

                // The SDK reports the size first and the caller allocates it; a reported size of
                // 4096 gives a 4096-byte blob.
                _blob = new byte[lpeDataSize];
                status = m_sdk.PrepareLpeData(session, _blob);
                if (status != IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                {
                    throw new Exception("Prepare Lpe Data call failed.");
                }
            }
            catch (Exception ex)
            {
                AudioServiceLogger.Instance.LogMessage(String.Format("Failed to prepare lpe package: {0}", ex), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                // A model file that cannot be read throws while status still holds OK.
                if (status == IntelWovSdkStatus.INTELWOVSDK_STATUS_OK)
                {
                    status = IntelWovSdkStatus.INTELWOVSDK_STATUS_UNKNOWN_ERROR;
                }
            }

            // Reached after success and after any caught exception.
            if (session != 0)
            {
                m_sdk.DestroySession(session);
            }

            return status;
        }

        private IIntelWovSdk m_sdk = null;
    }
}
