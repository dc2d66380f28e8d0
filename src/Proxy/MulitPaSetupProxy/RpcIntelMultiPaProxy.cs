/*
 * Bridges callbacks from the native RpcServer.dll to a managed IIntelMultiPaSetupProxy
 * implementation. Init wraps each protected handler in a delegate, keeps it in a field and passes
 * it to the matching native setter, and Dispose passes null to each of those setters. Each handler
 * turns native pointers into strings or arrays and reports the call to the INotify visitor unless
 * the app guid is HwkwsAssistant.Id. It then forwards the call to the implementation and returns
 * its uint status, copying output back into caller buffers on success. The expected order is
 * constructor, then Init, then Dispose.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;
using MiteRia.DataTypes.RpcTypes;
using MiteRia.Logger;
using MiteRia.MultiPa.PersonalAssistant;
using MiteRia.Proxy.ApiVersionSelection;

namespace MiteRia.Proxy.MulitPaSetupProxy
{
    public class RpcIntelMultiPaProxy : IDisposable
    {
        /// <summary>
        /// Receives every forwarded call. It is either injected through the constructor or built
        /// there as a default.
        /// </summary>
        private IIntelMultiPaSetupProxy m_intelMultiPaSetupProxy;
        /// <summary>
        /// The constructor registers this instance with this visitor, and NotifyExceptForCortana
        /// reports calls to it.
        /// </summary>
        private INotify m_visitor;
        /// <summary>
        /// These delegate fields keep each registered delegate reachable for as long as this object
        /// is. A delegate passed to native code as a function pointer must not be garbage collected
        /// while native code can still call it, or the call would land on freed thunk memory.
        /// </summary>
        private AssistantSubscribeDelegate m_assistantSubscribeDelegate;
        private AssistantUnsubscribeDelegate m_assistantUnsubscribeDelegate;
        private RegisterPdtDelegate m_registerPdtDelegate;
        private RegisterUdtDelegate m_registerUdtDelegate;
        private AddSvDelegate m_addSvDelegate;
        private UnregisterPdtDelegate m_unregisterPdtDelegate;
        private UnregisterUdtDelegate m_unregisterUdtDelegate;
        private RemoveSvDelegate m_removeSvDelegate;
        private QueryCapabilitiesDelegate m_queryCapabilitiesDelegate;
        private QueryCurrentLanguageDelegate m_queryCurrentLanguageDelegate;
        private GetMultiPaApiVersionDelegate m_getMultiPaApiVersionDelegate;
        private SetMultiPaParameterDelegate m_setMultiPaParameterDelegate;
        private GetMultiPaParameterDelegate m_getMultiPaParameterDelegate;
        
        /// <summary>
        /// _visitor must be non-null because it is dereferenced at once. RegisterTrigger runs
        /// before m_intelMultiPaSetupProxy is assigned, so anything it does with this instance at
        /// that moment finds that field still null.
        /// </summary>
        public RpcIntelMultiPaProxy(INotify _visitor, IIntelMultiPaSetupProxy _mulitPaSetupProxyImplementation = null)
        {
            m_visitor = _visitor;
            m_visitor.RegisterTrigger(this);
            // With no injected implementation, a default IntelMultiPaSetupProxyImplementation is
            // built with two null arguments.
            m_intelMultiPaSetupProxy = _mulitPaSetupProxyImplementation ?? new IntelMultiPaSetupProxyImplementation(null, null);
        }

        #region methods
        /// <summary>
        /// Creates all thirteen delegates before registering any of them, so every field is set
        /// before native code gets a pointer. Calling Init again replaces the fields, and the
        /// earlier delegates can then be collected.
        /// </summary>
        public void Init()
        {
            m_assistantSubscribeDelegate = new AssistantSubscribeDelegate(AssistantSubscribe);
            m_assistantUnsubscribeDelegate = new AssistantUnsubscribeDelegate(AssistantUnsubscribe);
            m_registerPdtDelegate = new RegisterPdtDelegate(RegisterPdt);
            m_registerUdtDelegate = new RegisterUdtDelegate(RegisterUdt);
            m_addSvDelegate = new AddSvDelegate(AddSv);
            m_unregisterPdtDelegate = new UnregisterPdtDelegate(UnregisterPdt);
            m_unregisterUdtDelegate = new UnregisterUdtDelegate(UnregisterUdt);
            m_removeSvDelegate = new RemoveSvDelegate(RemoveSv);
            m_queryCapabilitiesDelegate = new QueryCapabilitiesDelegate(QueryCapabilities);
            m_queryCurrentLanguageDelegate = new QueryCurrentLanguageDelegate(QueryCurrentLanguage);
            m_getMultiPaApiVersionDelegate = new GetMultiPaApiVersionDelegate(GetMultiPaApiVersion);
            m_setMultiPaParameterDelegate = new SetMultiPaParameterDelegate(SetParameter);
            m_getMultiPaParameterDelegate = new GetMultiPaParameterDelegate(GetParameter);

            //low level function calls
            SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(m_assistantSubscribeDelegate);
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
            SetIntelMultiPaSetupProxyGetMultiPaParameterDelegate(m_getMultiPaParameterDelegate);
        }

        /// <summary>
        /// Clears each native registration in the same order Init set them. The delegate fields are
        /// left alone, so the delegates stay reachable until this object itself is unreachable.
        /// </summary>
        public void Dispose()
        {
            //low level function calls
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

        /// <summary>
        /// NoInlining keeps this handler as its own stack frame. NotifyExceptForCortana reads frame
        /// 1 and so reports this method's name and parameter types; the same holds for each handler
        /// that notifies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint AssistantSubscribe(Guid _appGuid, IntPtr _vendorAcronym, uint _appLanguage)
        {
            NotifyExceptForCortana(_appGuid);
            // Marshal.PtrToStringUni reads a null-terminated UTF-16 string and yields null for a
            // zero pointer, so the implementation can receive a null acronym.
            var acronym = Marshal.PtrToStringUni(_vendorAcronym);
            return m_intelMultiPaSetupProxy.AssistantSubscribe(_appGuid, acronym, _appLanguage);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected void AssistantUnsubscribe(Guid _appGuid)
        {
            NotifyExceptForCortana(_appGuid);
            m_intelMultiPaSetupProxy.AssistantUnsubscribe(_appGuid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint RegisterPdt(Guid _appGuid, uint _flags)
        {
            NotifyExceptForCortana(_appGuid);
            return m_intelMultiPaSetupProxy.RegisterPdt(_appGuid, _flags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, IntPtr _phraseModelPath, IntPtr _reserved, uint _flags)
        {
            NotifyExceptForCortana(_appGuid);
            // Both pointers are read as UTF-16 strings. A zero pointer becomes null, not an empty
            // string.
            var modelPath = Marshal.PtrToStringUni(_phraseModelPath);
            var reserved = Marshal.PtrToStringUni(_reserved);
            return m_intelMultiPaSetupProxy.RegisterUdt(_appGuid, _udtModelIdentifier, modelPath, reserved, _flags);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, IntPtr _svModelPath, IntPtr _reserved)
        {
            NotifyExceptForCortana(_appGuid);
            // The same conversion as in RegisterUdt: a zero model path or reserved pointer arrives
            // as null.
            var modelPath = Marshal.PtrToStringUni(_svModelPath);
            var reserved = Marshal.PtrToStringUni(_reserved);
            return m_intelMultiPaSetupProxy.AddSv(_appGuid, _udtModelIdentifier, _svModelIdentifier, modelPath, reserved);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint UnregisterPdt(Guid _appGuid)
        {
            NotifyExceptForCortana(_appGuid);
            return m_intelMultiPaSetupProxy.UnregisterPdt(_appGuid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier)
        {
            NotifyExceptForCortana(_appGuid);
            return m_intelMultiPaSetupProxy.UnregisterUdt(_appGuid, _udtModelIdentifier);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier)
        {
            NotifyExceptForCortana(_appGuid);
            return m_intelMultiPaSetupProxy.RemoveSv(_appGuid, _udtModelIdentifier, _svModelIdentifier);
        }

        /// <summary>
        /// This call has no app guid, so the notify decision is made from the acronym instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint QueryCapabilities(IntPtr _vendorAcronym, ref ushort _numberOfSupportedLanguages, IntPtr _supportedLanguages)
        {
            var acronym = Marshal.PtrToStringUni(_vendorAcronym);
            // The HwkwsAssistant acronym maps to its guid, which skips notification. Any other
            // acronym maps to Guid.Empty, and that call is reported unless Guid.Empty equals
            // HwkwsAssistant.Id.
            NotifyExceptForCortana(HwkwsAssistant.Acronym.Equals(acronym) ? HwkwsAssistant.Id : Guid.Empty);
            // The count is the caller's buffer capacity on entry and the reported count on return,
            // so the capacity is saved before the call overwrites it. For example, if the caller
            // passes 4 and the implementation reports 3, three entries are copied; if it reports
            // 6, none are.
            ushort capacity = _numberOfSupportedLanguages;
            // With no native buffer, null is passed so the implementation can answer with the
            // count alone. Otherwise an array sized to the capacity is offered.
            uint[] supportedLanguagesArr = ((_supportedLanguages == IntPtr.Zero) ? null : new uint[_numberOfSupportedLanguages]);

            uint hr = m_intelMultiPaSetupProxy.QueryCapabilities(acronym, ref _numberOfSupportedLanguages, ref supportedLanguagesArr);
            if (hr == 0)
            {
                // Copies only when the returned array and the caller's buffer can hold the reported
                // count. Otherwise the caller gets the count and an untouched buffer.
                if (supportedLanguagesArr != null && supportedLanguagesArr.Length >= _numberOfSupportedLanguages && _numberOfSupportedLanguages <= capacity)
                {
                    // Marshal.Copy has no uint[] overload, so the values are cast to int. In an
                    // unchecked context the cast keeps the bit pattern, so values above
                    // int.MaxValue reach the native buffer unchanged. Only the first count entries
                    // are written.
                    Marshal.Copy(Array.ConvertAll(supportedLanguagesArr, c => (int)c), 0, _supportedLanguages, _numberOfSupportedLanguages);
                }
            }

            return hr;
        }

        /// <summary>
        /// Returns 21 without calling the implementation when _parameterValue is a zero pointer.
        /// Otherwise the pointer and _parameterSize are wrapped in a ManagedMemoryRegion, and its
        /// GetDataArray result is the byte array passed on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint SetParameter(Guid _appGuid, uint _parameterId, uint _reserved, bool _nonVolatile, IntPtr _parameterValue, uint _parameterSize)
        {
            NotifyExceptForCortana(_appGuid);

            IntPtr data = IntPtr.Zero;
            if (data != _parameterValue)
            {
                ManagedMemoryRegion parameterData = new ManagedMemoryRegion(new MemoryRegion() { Data = _parameterValue, Size = _parameterSize });
                return m_intelMultiPaSetupProxy.SetParameter(_appGuid, _parameterId, _reserved, _nonVolatile, parameterData.GetDataArray());
            }

            return 21;
        }

        /// <summary>
        /// _parameterSize is in-out, as in QueryCapabilities. Unlike the other handlers, exceptions
        /// from notification or from the implementation are caught here, logged with the parameter
        /// id, and turned into a return of 19.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [ApiSwitchTrigger(ClientProxyApiState.Vesion2xMode)]
        protected uint GetParameter(Guid _appGuid, uint _parameterId, uint _reserved, IntPtr _parameterValue, ref uint _parameterSize)
        {
            try
            {
                NotifyExceptForCortana(_appGuid);
                // A zero pointer sends null, so the implementation can report just the size;
                // otherwise a buffer of the caller's stated size is offered.
                byte[] parameterData = ((_parameterValue == IntPtr.Zero) ? null : new byte[_parameterSize]);

                uint hr = m_intelMultiPaSetupProxy.GetParameter(_appGuid, _parameterId, _reserved, ref parameterData, ref _parameterSize);
                // A non-zero status passes straight back and nothing is copied.
                if (hr != 0)
                {
                    return hr;
                }
                if (hr == 0)
                {
                    // Copies as many bytes as the updated _parameterSize, and only when the
                    // returned array holds at least that many. For example, a reported size of 8
                    // with a 16-byte array copies 8 bytes. A null array copies nothing but still
                    // returns 0 with the new size.
                    if (parameterData != null && parameterData.Length >= _parameterSize)
                    {
                        Marshal.Copy(parameterData, 0, _parameterValue, (int)_parameterSize);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage(string.Format("Failed to get multiPa parameter: {0}.\n{1}", _parameterId, e.ToString()), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
            }
            return 19;
        }

        /// <summary>
        /// A plain pass-through with no notification and no NoInlining; both values come back
        /// through the ref parameters.
        /// </summary>
        protected uint QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas)
        {
            return m_intelMultiPaSetupProxy.QueryCurrentLanguage(ref _currentLanguage, ref _numberOfActivePas);
        }

        /// <summary>
        /// Also forwarded without notification; the version numbers come back through the out
        /// parameters.
        /// </summary>
        protected void GetMultiPaApiVersion(out uint _major, out uint _minor)
        {
            m_intelMultiPaSetupProxy.GetMultiPaApiVersion(out _major, out _minor);
        }

        /// <summary>
        /// True only for the exact HwkwsAssistant.Id guid.
        /// </summary>
        private bool IsCortanaCalling(Guid _guid)
        {
            return HwkwsAssistant.Id.Equals(_guid);
        }

        /// <summary>
        /// Frame 1 is the handler only if neither this method nor its caller is inlined, which is
        /// why both carry NoInlining.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyExceptForCortana(Guid _guid)
        {
            if (!IsCortanaCalling(_guid))
            {
                var caller = new StackFrame(1).GetMethod();
                // Reports the class name, the caller's name and its parameter type names. For
                // example, AssistantSubscribe gives Guid, IntPtr and UInt32, and a ref ushort
                // shows as UInt16&.
                m_visitor.Notify("RpcIntelMultiPaProxy", caller.Name, caller.GetParameters().Select(param => param.ParameterType.Name).ToArray());
            }
        }

        #endregion

        #region C++ dll Calls 

        /// <summary>
        /// Each import takes a delegate from Init, or null from Dispose, and passes it to the
        /// native side as an unmanaged function pointer.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(AssistantSubscribeDelegate _assistantSubscribeDelegate);
        /// <summary>
        /// This setter alone is declared with no return value; the others return a UInt32.
        /// </summary>
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern void SetIntelMultiPaSetupProxyAssistantUnsubscribeDelegate(AssistantUnsubscribeDelegate _assistantUnsubscribeDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyRegisterPdtDelegate(RegisterPdtDelegate _registerPdtDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyRegisterUdtDelegate(RegisterUdtDelegate _registerUdtDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyAddSvDelegate(AddSvDelegate _addSvDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyUnregisterPdtDelegate(UnregisterPdtDelegate _unregisterPdtDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyUnregisterUdtDelegate(UnregisterUdtDelegate _unregisterUdtDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyRemoveSvDelegate(RemoveSvDelegate _removeSvDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyQueryCapabilitiesDelegate(QueryCapabilitiesDelegate _queryCapabilitiesDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyQueryCurrentLanguageDelegate(QueryCurrentLanguageDelegate _queryCurrentLanguageDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyGetMultiPaApiVersionDelegate(GetMultiPaApiVersionDelegate _getMultiPaApiVersionDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxySetMultiPaParameterDelegate(SetMultiPaParameterDelegate _setMultiPaParameterDelegate);
        [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 SetIntelMultiPaSetupProxyGetMultiPaParameterDelegate(GetMultiPaParameterDelegate _getMultiPaParameterDelegate);

        #endregion
    }
}
