/*
 * Bridges a native RPC server library to a managed IIntelMultiPaSetupProxy. Init wraps thirteen
 * protected handler methods in delegates, keeps them in fields and passes each one to its setter
 * in RpcServer.dll. Dispose passes null to the same setters. The handlers turn native UTF-16
 * string pointers into strings and raw buffers into arrays, forward the call to the wrapped
 * implementation, and copy results back into native buffers. Init must run before native callbacks
 * can reach the implementation.
 */
using MiteRia.DataTypes;
using MiteRia.DataTypes.RpcTypes;
using System;
using System.Runtime.InteropServices;
using MiteRia.Logger;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    #region RPC client and server code

    public class RpcIntelMultiPaProxy : IDisposable
    {
        /// <summary>
        /// The implementation that every handler forwards to; it is set once in the constructor.
        /// </summary>
        private IIntelMultiPaSetupProxy m_intelMultiPaSetupProxy;

        #region Methods delegates

        //Delegate for AssistantSubscribe
        AssistantSubscribeDelegate m_assistantSubscribeDelegate;

        //Delegate for AssistantUnsubscribe
        AssistantUnsubscribeDelegate m_assistantUnsubscribeDelegate;

        //Delegate for RegisterPdt
        RegisterPdtDelegate m_registerPdtDelegate;

        //Delegate for RegisterUdt
        RegisterUdtDelegate m_registerUdtDelegate;

        //Delegate for AddSv
        AddSvDelegate m_addSvDelegate;

        //Delegate for UnregisterPdt
        UnregisterPdtDelegate m_unregisterPdtDelegate;

        //Delegate for UnregisterUdt
        UnregisterUdtDelegate m_unregisterUdtDelegate;

        //Delegate for RemoveSv
        RemoveSvDelegate m_removeSvDelegate;

        //Delegate for QueryCapabilities
        QueryCapabilitiesDelegate m_queryCapabilitiesDelegate;

        //Delegate for QueryCurrentLanguage
        QueryCurrentLanguageDelegate m_queryCurrentLanguageDelegate;

        //Delegate for GetMultiPaApiVersion
        GetMultiPaApiVersionDelegate m_getMultiPaApiVersionDelegate;

        //Delegate for SetMultiPaParameter
        SetMultiPaParameterDelegate m_setMultiPaParameterDelegate;

        //Delegate for GetParameter
        GetMultiPaParameterDelegate m_getMultiPaParameterDelegate;

        #endregion

        #region Native methods functions declarations
        //Function for setting the AssistantSubscribe delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(AssistantSubscribeDelegate _assistantSubscribeDelegate);

        //Function for setting the AssistantUnsubscribe delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern void SetIntelMultiPaSetupProxyAssistantUnsubscribeDelegate(AssistantUnsubscribeDelegate _assistantUnsubscribeDelegate);

        //Function for setting the RegisterPdt delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyRegisterPdtDelegate(RegisterPdtDelegate _registerPdtDelegate);

        //Function for setting the RegisterUdt delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyRegisterUdtDelegate(RegisterUdtDelegate _registerUdtDelegate);

        //Function for setting the AddSv delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyAddSvDelegate(AddSvDelegate _addSvDelegate);

        //Function for setting the UnregisterPdt delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyUnregisterPdtDelegate(UnregisterPdtDelegate _unregisterPdtDelegate);

        //Function for setting the UnregisterUdt delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyUnregisterUdtDelegate(UnregisterUdtDelegate _unregisterUdtDelegate);

        //Function for setting the RemoveSv delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyRemoveSvDelegate(RemoveSvDelegate _removeSvDelegate);

        //Function for setting the QueryCapabilitiesDelegate delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyQueryCapabilitiesDelegate(QueryCapabilitiesDelegate _queryCapabilitiesDelegate);

        //Function for setting the QueryCurrentLanguageDelegate delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyQueryCurrentLanguageDelegate(QueryCurrentLanguageDelegate _queryCurrentLanguageDelegate);

        //Function for setting the GetMultiPaApiVersion delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyGetMultiPaApiVersionDelegate(GetMultiPaApiVersionDelegate _getMultiPaApiVersionDelegate);

        //Function for setting the SetMultiPaParameter method.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxySetMultiPaParameterDelegate(SetMultiPaParameterDelegate _setMultiPaParameterDelegate);

        //Function for setting the GetParameter delegate.
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        static extern UInt32 SetIntelMultiPaSetupProxyGetMultiPaParameterDelegate(GetMultiPaParameterDelegate _getMultiPaParameterDelegate);

        #endregion

        #region Constructor and Init

        public RpcIntelMultiPaProxy(IIntelMultiPaSetupProxy _mulitPaSetupProxyImplementation) : base()
        {
            m_intelMultiPaSetupProxy = _mulitPaSetupProxyImplementation;
        }

        /// <summary>
        /// The delegates are stored in fields, not locals, so they stay reachable by the garbage
        /// collector for as long as native code may call through them. A collected delegate would
        /// leave the native side holding a dead function pointer.
        /// </summary>
        public void Init()
        {
            //Creating the AssistantSubscribe delegate.
            m_assistantSubscribeDelegate = new AssistantSubscribeDelegate(AssistantSubscribe);

            //Creating the AssistantUnsubscribe delegate.
            m_assistantUnsubscribeDelegate = new AssistantUnsubscribeDelegate(AssistantUnsubscribe);

            //Creating the RegisterPdt delegate.
            m_registerPdtDelegate = new RegisterPdtDelegate(RegisterPdt);

            //Creating the RegisterUdt delegate.
            m_registerUdtDelegate = new RegisterUdtDelegate(RegisterUdt);

            //Creating the AddSv delegate.
            m_addSvDelegate = new AddSvDelegate(AddSv);

            //Creating the UnregisterPdt delegate.
            m_unregisterPdtDelegate = new UnregisterPdtDelegate(UnregisterPdt);

            //Creating the UnregisterUdt delegate.
            m_unregisterUdtDelegate = new UnregisterUdtDelegate(UnregisterUdt);

            //Creating the RemoveSv delegate.
            m_removeSvDelegate = new RemoveSvDelegate(RemoveSv);

            //Creating the QueryCapabilities delegate.
            m_queryCapabilitiesDelegate = new QueryCapabilitiesDelegate(QueryCapabilities);

            //Creating the QueryCurrentLanguage delegate.
            m_queryCurrentLanguageDelegate = new QueryCurrentLanguageDelegate(QueryCurrentLanguage);

            //Creating the GetMultiPaApiVersion delegate.
            m_getMultiPaApiVersionDelegate = new GetMultiPaApiVersionDelegate(GetMultiPaApiVersion);

            //Creating the SetMultiPaParameter delegate.
            m_setMultiPaParameterDelegate = new SetMultiPaParameterDelegate(SetParameter);

            //Creating the GetMultiPaParameter delegate.
            m_getMultiPaParameterDelegate = new GetMultiPaParameterDelegate(GetParameter);

            //Passing the delegates to the native code.
            SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(m_assistantSubscribeDelegate);
            // All the setters except this one return a UInt32 status; none of the statuses is
            // checked here.
            SetIntelMultiPaSetupProxyAssistantUnsubscribeDelegate(m_assistantUnsubscribeDelegate);
            SetIntelMultiPaSetupProxyRegisterPdtDelegate(m_registerPdtDelegate);
            SetIntelMultiPaSetupProxyRegisterUdtDelegate(m_registerUdtDelegate);
            SetIntelMultiPaSetupProxyAddSvDelegate(m_addSvDelegate);
            SetIntelMultiPaSetupProxyUnregisterPdtDelegate(m_unregisterPdtDelegate);
            SetIntelMultiPaSetupProxyUnregisterUdtDelegate(m_unregisterUdtDelegate);
            SetIntelMultiPaSetupProxyRemoveSvDelegate(m_removeSvDelegate);
            SetIntelMultiPaSetupProxyQueryCapabilitiesDelegate(m_queryCapabilitiesDelegate);
            SetIntelMultiPaSetupProxyQueryCurrentLanguageDelegate(m_queryCurrentLanguageDelegate);
            SetIntelMultiPaSetupProxyGetMultiPaApiVersionDelegate(m_getMultiPaApiVersionDelegate);
            SetIntelMultiPaSetupProxySetMultiPaParameterDelegate(m_setMultiPaParameterDelegate);
            // The registration order does not depend on any handler; each setter registers one
            // independent callback.
            SetIntelMultiPaSetupProxyGetMultiPaParameterDelegate(m_getMultiPaParameterDelegate);
        }
        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Passing null to each setter makes native code drop its callbacks. The delegate fields
        /// are left assigned, so the delegates stay alive for as long as this object does. The
        /// wrapped implementation is not disposed here.
        /// </summary>
        public void Dispose()
        {
            SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(null);
            SetIntelMultiPaSetupProxyAssistantUnsubscribeDelegate(null);
            SetIntelMultiPaSetupProxyRegisterPdtDelegate(null);
            SetIntelMultiPaSetupProxyRegisterUdtDelegate(null);
            SetIntelMultiPaSetupProxyAddSvDelegate(null);
            SetIntelMultiPaSetupProxyUnregisterPdtDelegate(null);
            SetIntelMultiPaSetupProxyUnregisterUdtDelegate(null);
            SetIntelMultiPaSetupProxyRemoveSvDelegate(null);
            SetIntelMultiPaSetupProxyQueryCapabilitiesDelegate(null);
            SetIntelMultiPaSetupProxyQueryCurrentLanguageDelegate(null);
            SetIntelMultiPaSetupProxyGetMultiPaApiVersionDelegate(null);
            SetIntelMultiPaSetupProxySetMultiPaParameterDelegate(null);
            SetIntelMultiPaSetupProxyGetMultiPaParameterDelegate(null);
        }

        #endregion

        #region RPC client and server functions

        #region SetupApi

        /// <summary>
        /// PtrToStringUni reads a null-terminated UTF-16 string and returns null for IntPtr.Zero,
        /// so a missing acronym reaches the implementation as null.
        /// </summary>
        protected UInt32 AssistantSubscribe(Guid _appGuid, IntPtr _vendorAcronym, UInt32 _appLanguage)
        {
            String vendorAcronym = Marshal.PtrToStringUni(_vendorAcronym);
            return m_intelMultiPaSetupProxy.AssistantSubscribe(_appGuid, vendorAcronym, _appLanguage);
        }

        protected void AssistantUnsubscribe(Guid _appGuid)
        {
            m_intelMultiPaSetupProxy.AssistantUnsubscribe(_appGuid);
        }

        protected UInt32 RegisterPdt(Guid _appGuid, UInt32 _flags)
        {
            return m_intelMultiPaSetupProxy.RegisterPdt(_appGuid, _flags);
        }

        /// <summary>
        /// Both pointers are converted the same way, so a zero path or reserved pointer arrives at
        /// the implementation as null.
        /// </summary>
        protected UInt32 RegisterUdt(Guid _appGuid, UInt32 _udtModelIdentifier, IntPtr _phraseModelPath, IntPtr _reserved, UInt32 _flags)
        {
            String phraseModelPath = Marshal.PtrToStringUni(_phraseModelPath);
            String reserved        = Marshal.PtrToStringUni(_reserved);
            return m_intelMultiPaSetupProxy.RegisterUdt(_appGuid, _udtModelIdentifier, phraseModelPath, reserved, _flags);
        }

        /// <summary>
        /// The model identifiers pass through unchanged; only the two pointer arguments are
        /// converted to strings.
        /// </summary>
        protected UInt32 AddSv(Guid _appGuid, UInt32 _udtModelIdentifier, UInt32 _svModelIdentifier, IntPtr _svModelPath, IntPtr _reserved)
        {
            String svModelPath = Marshal.PtrToStringUni(_svModelPath);
            String reserved    = Marshal.PtrToStringUni(_reserved);
            return m_intelMultiPaSetupProxy.AddSv(_appGuid, _udtModelIdentifier, _svModelIdentifier, svModelPath, reserved);
        }

        protected UInt32 UnregisterPdt(Guid _appGuid)
        {
            return m_intelMultiPaSetupProxy.UnregisterPdt(_appGuid);
        }

        protected UInt32 UnregisterUdt(Guid _appGuid, UInt32 _udtModelIdentifier)
        {
            return m_intelMultiPaSetupProxy.UnregisterUdt(_appGuid, _udtModelIdentifier); 
        }

        protected UInt32 RemoveSv(Guid _appGuid, UInt32 _udtModelIdentifier, UInt32 _svModelIdentifier)
        {
            return m_intelMultiPaSetupProxy.RemoveSv(_appGuid, _udtModelIdentifier, _svModelIdentifier);
        }

        /// <summary>
        /// On entry _numberOfSupportedLanguages is the capacity of the native buffer. Through the
        /// ref parameter the implementation can change it to the count it reports, and it can
        /// replace the array as well. The final count is returned to the native caller whether or
        /// not anything is copied.
        /// </summary>
        protected UInt32 QueryCapabilities(IntPtr _vendorAcronym, ref UInt16 _numberOfSupportedLanguages, IntPtr _supportedLanguages)
        {
            String vendorAcronym = Marshal.PtrToStringUni(_vendorAcronym);
            // A zero buffer pointer becomes a null array, which lets a caller ask only for the
            // language count.
            UInt32[] supportedLanguages = _supportedLanguages == IntPtr.Zero ? null : new UInt32[_numberOfSupportedLanguages];
            // Saves the capacity before the ref call below can overwrite the count; this saved
            // value caps the copy.
            UInt16 bufferCount = _numberOfSupportedLanguages;
            UInt32 errorCode = m_intelMultiPaSetupProxy.QueryCapabilities(vendorAcronym, ref _numberOfSupportedLanguages, ref supportedLanguages);

            if (errorCode == (UInt32)MultiPaSetupErrorCodes.MultiPaSuccess)
            {
                // Worked example: the native buffer holds 4 entries, and the implementation
                // reports 6 and returns a 6-element array. The check 6 >= 6 passes and 4 values
                // are copied, while 6 goes back as the count. If the array is shorter than the
                // reported count, nothing is copied, although success is still returned.
                if (supportedLanguages != null && supportedLanguages.Length >= _numberOfSupportedLanguages)
                {
                    // Copies the reported count, limited to the caller's buffer count; the values
                    // are reinterpreted as int because Marshal.Copy has no UInt32 overload.
                    Marshal.Copy(Array.ConvertAll(supportedLanguages, c => (int)c), 0, _supportedLanguages, Math.Min(_numberOfSupportedLanguages, bufferCount));
                }
            }

            return errorCode;
        }

        /// <summary>
        /// Wraps the native pointer and size in a ManagedMemoryRegion, then hands the data array
        /// taken from it to the implementation with the remaining arguments unchanged.
        /// </summary>
        protected UInt32 SetParameter(Guid _appGuid, UInt32 _parameterId, UInt32 _reserved, bool _nonVolatile, IntPtr _parameterValue, UInt32 _parameterSize)
        {
            var parameterData = new ManagedMemoryRegion(new MemoryRegion() { Data = _parameterValue, Size = _parameterSize });
            return m_intelMultiPaSetupProxy.SetParameter(_appGuid, _parameterId, _reserved, _nonVolatile, parameterData.GetDataArray());
        }

        /// <summary>
        /// The incoming _parameterSize is the native buffer's size. The implementation may change
        /// both the array and the size through its ref parameters. Any exception raised while
        /// building, calling or copying is logged with the parameter id and turned into the
        /// internal error code.
        /// </summary>
        protected UInt32 GetParameter(Guid _appGuid, UInt32 _parameterId, UInt32 _reserved, IntPtr _parameterValue, ref UInt32 _parameterSize)
        {
            UInt32 result = (UInt32)MultiPaSetupErrorCodes.MediaProxyMultiPaInternalError;
            try
            {
                // A zero pointer gives a null array, so the implementation can report only the
                // required size.
                Byte[] parameterValue = _parameterValue == IntPtr.Zero ? null : new Byte[_parameterSize];
                result = m_intelMultiPaSetupProxy.GetParameter(_appGuid, _parameterId, _reserved, ref parameterValue, ref _parameterSize);
                if (result != (UInt32)MultiPaSetupErrorCodes.MultiPaSuccess)
                {
                    // A failure status from the implementation is returned as is, and nothing is
                    // copied.
                    return result;
                }

                // Worked example: the native buffer is 8 bytes, and the implementation returns a
                // 16-byte array and a size of 16. Sixteen bytes are then copied. If the array is
                // shorter than the reported size, nothing is copied, but success is still returned
                // with the updated size.
                if (result == (UInt32)MultiPaSetupErrorCodes.MultiPaSuccess && parameterValue != null && (UInt32)parameterValue.Length >= _parameterSize)
                {
                    Marshal.Copy(parameterValue, 0, _parameterValue, (int)_parameterSize);
                }

                return (UInt32)MultiPaSetupErrorCodes.MultiPaSuccess;
            }
            catch(Exception _e)
            {
                AudioServiceLogger.Instance.LogMessage(string.Format("Failed to get multiPa parameter: {0}.\n{1}", _parameterId, _e.ToString()), System.Diagnostics.EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return (UInt32)MultiPaSetupErrorCodes.MediaProxyMultiPaInternalError;
            }
            
        }
        #endregion

        #region EnrollmentApi

        protected UInt32 AddSid(Guid _appGuid, UInt32 _modelId)
        {
            return m_intelMultiPaSetupProxy.AddSid(_appGuid, _modelId);
        }

        protected UInt32 RemoveSid(Guid _appGuid, UInt32 _modelId)
        {
            return m_intelMultiPaSetupProxy.RemoveSid(_appGuid, _modelId);
        }

        protected UInt32 StartEnrollment(Guid _appGuid, UInt32 _reserved)
        {
            return m_intelMultiPaSetupProxy.StartEnrollment(_appGuid, _reserved);
        }

        /// <summary>
        /// A zero audio pointer produces a null array, while _utteranceDataSize is still passed to
        /// the implementation as given.
        /// </summary>
        protected UInt32 FeedEnrollmentData(Guid _appGuid, IntPtr _utteranceAudioData, UInt32 _utteranceDataSize, UInt32 _utteranceType, IntPtr _utteranceTranscript, UInt32 _commandEndFrame)
        {
            // The audio buffer is allocated at the stated size and filled from the native pointer.
            Byte[] raw = _utteranceAudioData == IntPtr.Zero ? null : new Byte[_utteranceDataSize];
            if (raw != null)
            {
                Marshal.Copy(_utteranceAudioData, raw, 0, raw.Length);
            }
            // A zero transcript pointer gives a null transcript.
            String transcript = Marshal.PtrToStringUni(_utteranceTranscript);
            return m_intelMultiPaSetupProxy.FeedEnrollmentData(_appGuid, raw, _utteranceDataSize, _utteranceType, transcript, _commandEndFrame);
        }

        protected UInt32 CompleteEnrollment(Guid _appGuid, UInt32 _modelId)
        {
            return m_intelMultiPaSetupProxy.CompleteEnrollment(_appGuid, _modelId);
        }

        protected UInt32 RemoveEnrollment(Guid _appGuid, UInt32 _modelId)
        {
            return m_intelMultiPaSetupProxy.RemoveEnrollment(_appGuid, _modelId);
        }

        /// <summary>
        /// The incoming pointer is read as a UTF-16 string before the call, and that string is
        /// passed to the implementation by ref.
        /// </summary>
        protected UInt32 QueryEnrollmentConfiguration(Guid _appGuid, ref IntPtr _configurationDescription)
        {
            String description = Marshal.PtrToStringUni(_configurationDescription);
            return m_intelMultiPaSetupProxy.QueryEnrollmentConfiguration(_appGuid, ref description);
        }
        #endregion

        #region Version common API

        /// <summary>
        /// Both values are passed by ref, so whatever the implementation writes into them is
        /// returned to the native caller.
        /// </summary>
        protected UInt32 QueryCurrentLanguage(ref UInt32 _currentLanguage, ref UInt16 _numberOfActivePas)
        {
            return m_intelMultiPaSetupProxy.QueryCurrentLanguage(ref _currentLanguage, ref _numberOfActivePas);
        }

        /// <summary>
        /// The version numbers come entirely from the implementation; this method adds no version
        /// logic of its own.
        /// </summary>
        protected void GetMultiPaApiVersion(out UInt32 _major, out UInt32 _minor)
        {
            m_intelMultiPaSetupProxy.GetMultiPaApiVersion(out _major, out _minor);
        }
        #endregion
        #endregion
    }
    #endregion
}
