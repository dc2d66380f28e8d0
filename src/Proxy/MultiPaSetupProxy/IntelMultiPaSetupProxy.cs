/*
 * Forwards each multi-PA setup call unchanged to an inner IIntelMultiPaSetupProxy and returns its
 * result, after telling a visitor that the API was used. Most methods first call
 * NotifyExceptForCortana, which reports the calling method's name and parameter type names unless
 * the guid belongs to PersonalAssistant.HwkwsAssistant, and then send a parameterless Notify.
 * QueryCurrentLanguage and GetMultiPaApiVersion send only the parameterless Notify. The
 * constructor registers the proxy as a trigger with the visitor.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using MiteRia.MultiPa;
using MiteRia.Proxy.ApiVersionSelection;
using MiteRia.DataTypes;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    /// <summary>
    /// Generic proxy, forwarding call to IIntelMultiPaSetupProxy to implementation.
    /// </summary>
    public class IntelMultiPaSetupProxy : IIntelMultiPaSetupProxy
    {
        /// <summary>
        /// May be null when built through the parameterless constructor; every Notify call guards
        /// for that.
        /// </summary>
        private INotify m_visitor;
        /// <summary>
        /// Receives each call after notification. Unlike m_visitor, it is used without a null
        /// check, so forwarding needs an implementation passed to the two-argument constructor.
        /// </summary>
        private IIntelMultiPaSetupProxy m_apiImplementation;

        /// <summary>
        /// Leaves both the implementation and the visitor null, so all notifications are skipped.
        /// </summary>
        public IntelMultiPaSetupProxy()
            : this(null, null) { }

        public IntelMultiPaSetupProxy(IIntelMultiPaSetupProxy _apiImplementation, INotify _clientProxyVisitor)
        {
            m_apiImplementation = _apiImplementation;

            m_visitor = _clientProxyVisitor;
            // The visitor is stored before RegisterTrigger is called with this instance.
            // Registration happens once, before any call, and is skipped when no visitor is given.
            m_visitor?.RegisterTrigger(this);
        }

        /// <summary>
        /// NoInlining keeps this method as its own stack frame. NotifyExceptForCortana reads one
        /// frame up to get the name AssistantSubscribe, and the same holds for each public method
        /// that calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint AssistantSubscribe(Guid _appGuid, string _vendorAcronym, uint _appLanguage)
        {
            // The named notification comes first, then the parameterless Notify, then the
            // forwarded call. An exception from the visitor stops the call before it reaches the
            // implementation.
            NotifyExceptForCortana(_appGuid);

            // The parameterless notification is sent for every caller, including HwkwsAssistant
            // callers, unlike the named one above.
            m_visitor?.Notify();
            return m_apiImplementation.AssistantSubscribe(_appGuid, _vendorAcronym, _appLanguage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public void AssistantUnsubscribe(Guid _appGuid)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            m_apiImplementation.AssistantUnsubscribe(_appGuid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint RegisterPdt(Guid _appGuid, uint _flags)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.RegisterPdt(_appGuid, _flags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved, uint _flags)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.RegisterUdt(_appGuid, _udtModelIdentifier, _phraseModelPath, _reserved, _flags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, string _svModelPath, string _reserved)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.AddSv(_appGuid, _udtModelIdentifier, _svModelIdentifier, _svModelPath, _reserved);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint UnregisterPdt(Guid _appGuid)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.UnregisterPdt(_appGuid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.UnregisterUdt(_appGuid, _udtModelIdentifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.RemoveSv(_appGuid, _udtModelIdentifier, _svModelIdentifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint QueryCapabilities(string _vendorAcronym, ref ushort _numberOfSupportedLanguages, [In][Out][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] ref uint[] _supportedLanguages)
        {
            // QueryCapabilities has no guid, so one is derived from the acronym. A match with
            // HwkwsAssistant.Acronym yields its Id and suppresses the named notification; any
            // other acronym yields Guid.Empty and is reported.
            NotifyExceptForCortana(PersonalAssistant.HwkwsAssistant.Acronym.Equals(_vendorAcronym) ? PersonalAssistant.HwkwsAssistant.Id : Guid.Empty);

            m_visitor?.Notify();
            // The ref arguments are passed through, so values the implementation sets reach the
            // caller.
            return m_apiImplementation.QueryCapabilities(_vendorAcronym, ref _numberOfSupportedLanguages, ref _supportedLanguages);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas)
        {
            // This method takes no guid, so it sends only the parameterless notification, whoever
            // the caller is.
            m_visitor?.Notify();
            return m_apiImplementation.QueryCurrentLanguage(ref _currentLanguage, ref _numberOfActivePas);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Inconclusive)]
        public void GetMultiPaApiVersion(out uint _major, out uint _minor)
        {
            // In this state client couldn't indicate Corana call.
            m_visitor?.Notify();
            // This is the only method here tagged Inconclusive instead of Vesion2xMode.
            m_apiImplementation.GetMultiPaApiVersion(out _major, out _minor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint SetParameter(Guid _appGuid, uint _parameterId, uint _reserved, bool _nonVolatile, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] byte[] _parameterValue)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.SetParameter(_appGuid, _parameterId, _reserved, _nonVolatile, _parameterValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint GetParameter(Guid _appGuid, uint _parameterId, uint _reserved, [In][Out][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] ref byte[] _parameterValue, ref uint _parameterSize)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            if (!IntPtr.Zero.Equals(_parameterValue))
            {
                return m_apiImplementation.GetParameter(_appGuid, _parameterId, _reserved, ref _parameterValue, ref _parameterSize);
            }

            return unchecked((uint)EMultiPaStatus.EMultiPaStatus_FAILURE_NULL_TYPE);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint AddSid(Guid _appGuid, uint _modelId)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.AddSid(_appGuid, _modelId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint RemoveSid(Guid _appGuid, uint _modelId)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.RemoveSid(_appGuid, _modelId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint StartEnrollment(Guid _appGuid, uint _reserved)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.StartEnrollment(_appGuid, _reserved);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint FeedEnrollmentData(Guid _appGuid, byte[] _utteranceAudioData, uint _utteranceDataSize, uint _utteranceType, string _utteranceTranscript, uint _commandEndFrame)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            // The audio buffer and its stated size are passed through unchanged; the proxy does no
            // length checks of its own.
            return m_apiImplementation.FeedEnrollmentData(_appGuid, _utteranceAudioData, _utteranceDataSize, _utteranceType, _utteranceTranscript, _commandEndFrame);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint CompleteEnrollment(Guid _appGuid, uint _modelId)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.CompleteEnrollment(_appGuid, _modelId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint RemoveEnrollment(Guid _appGuid, uint _modelId)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.RemoveEnrollment(_appGuid, _modelId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        public uint QueryEnrollmentConfiguration(Guid _appGuid, ref string _configurationDescription)
        {
            NotifyExceptForCortana(_appGuid);

            m_visitor?.Notify();
            return m_apiImplementation.QueryEnrollmentConfiguration(_appGuid, ref _configurationDescription);
        }

        /// <summary>
        /// Matches only the exact Id of PersonalAssistant.HwkwsAssistant; Guid.Empty and every
        /// other guid do not match.
        /// </summary>
        private bool IsCortanaCalling(Guid _guid)
        {
            return PersonalAssistant.HwkwsAssistant.Id.Equals(_guid);
        }

        /// <summary>
        /// NoInlining is needed here too, so that frame 1 is the public proxy method and not a
        /// frame further up the stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyExceptForCortana(Guid _guid)
        {
            if (!IsCortanaCalling(_guid))
            {
                // StackFrame(1) is the proxy method that called this one. For example, a call from
                // AddSv sends the visitor RpcIntelMultiPaProxy, AddSv and the type names Guid,
                // UInt32, UInt32, String, String.
                MethodBase method = new StackFrame(1).GetMethod();
                // Like the other calls, this skips the notification when the proxy was built with
                // no visitor.
                m_visitor?.Notify("RpcIntelMultiPaProxy", method.Name, method.GetParameters().Select(param => param.ParameterType.Name).ToArray());
            }
        }
    }
}
