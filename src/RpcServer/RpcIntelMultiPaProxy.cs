/*
 * Connects native callbacks from RpcServer.dll to a managed setup proxy. Init creates the proxy,
 * binds each private handler to a delegate field and passes that delegate to the matching native
 * setter, and Dispose passes null to each setter. Every handler turns native string pointers into
 * managed strings with PtrToStringUni, forwards the call to the proxy and returns its result
 * unchanged. Init must run before any callback arrives, because the proxy field is assigned only
 * there.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes.RpcTypes;
using MiteRia.Proxy;

namespace MiteRia.RpcServer
{
  public class RpcIntelMultiPaProxy : IDisposable
  {
    /// <summary>
    /// Assigned in Init and used by every handler below, so a callback arriving before Init would
    /// find this field null.
    /// </summary>
    private IntelMultiPaSetupProxy m_intelMultiPaSetupProxy;

    /// <summary>
    /// Each delegate field keeps alive the exact instance handed to native code. A delegate created
    /// inline in the setter call could be garbage-collected once the call returns, leaving native
    /// code holding a dead function pointer.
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

    /// <summary>
    /// Registers a callback function for Assistant_Subscribe function
    /// <param name="_assistantSubscribeDelegate">Assistant Subscribe callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(AssistantSubscribeDelegate _assistantSubscribeDelegate);

    /// <summary>
    /// Registers a callback function for Assistant_Unsubscribe function
    /// <param name="_assistantUnsubscribeDelegate">Assistant Unsubscribe callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern void SetIntelMultiPaSetupProxyAssistantUnsubscribeDelegate(AssistantUnsubscribeDelegate _assistantUnsubscribeDelegate);

    /// <summary>
    /// Registers a callback function for RegisterPdt function
    /// <param name="_registerPdtDelegate">RegisterPdt callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyRegisterPdtDelegate(RegisterPdtDelegate _registerPdtDelegate);

    /// <summary>
    /// Registers a callback function for RegisterUdt function
    /// <param name="_registerUdtDelegate">RegisterUdt callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyRegisterUdtDelegate(RegisterUdtDelegate _registerUdtDelegate);

    /// <summary>
    /// Registers a callback function for AddSv function
    /// <param name="_addSvDelegate">AddSv callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyAddSvDelegate(AddSvDelegate _addSvDelegate);

    /// <summary>
    /// Registers a callback function for UnregisterPdt function
    /// <param name="_unregisterPdtDelegate">UnregisterPdt callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyUnregisterPdtDelegate(UnregisterPdtDelegate _unregisterPdtDelegate);

    /// <summary>
    /// Registers a callback function for UnregisterUdt function
    /// <param name="_unregisterUdtDelegate">UnregisterUdt callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyUnregisterUdtDelegate(UnregisterUdtDelegate _unregisterUdtDelegate);

    /// <summary>
    /// Registers a callback function for RemoveSv function
    /// <param name="_removeSvDelegate">RemoveSv callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyRemoveSvDelegate(RemoveSvDelegate _removeSvDelegate);

    /// <summary>
    /// Registers a callback function for QueryCapabilities function
    /// <param name="_queryCapabilitiesDelegate">QueryCapabilities callback</param>
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyQueryCapabilitiesDelegate(QueryCapabilitiesDelegate _queryCapabilitiesDelegate);

    /// <summary>
    /// Registers the QueryCurrentLanguage callback with native code, in the same way as the setters
    /// above.
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyQueryCurrentLanguageDelegate(QueryCurrentLanguageDelegate _queryCurrentLanguageDelegate);

    /// <summary>
    /// Registers the GetMultiPaApiVersion callback, whose handler returns void and reports its
    /// results only through out parameters.
    /// </summary>
    [DllImport("RpcServer.dll", CharSet = CharSet.Unicode)]
    static extern uint SetIntelMultiPaSetupProxyGetMultiPaApiVersionDelegate(GetMultiPaApiVersionDelegate _getMultiPaApiVersionDelegate);

    /// <summary>
    /// Initialize process proxy.
    /// </summary>
    public void Init()
    {
      // Calling Init again replaces the proxy and every delegate, then registers the new delegates
      // in place of the old ones.
      m_intelMultiPaSetupProxy = new IntelMultiPaSetupProxy(false, (MiteRia.Controllers.IControl)null);

      // Each method-group conversion creates a new delegate object, and the fields keep those
      // objects reachable for as long as this instance lives.
      m_assistantSubscribeDelegate = AssistantSubscribe;
      m_assistantUnsubscribeDelegate = AssistantUnsubscribe;

      m_registerPdtDelegate = RegisterPdt;
      m_registerUdtDelegate = RegisterUdt;
      m_addSvDelegate = AddSv;
      
      m_unregisterPdtDelegate = UnregisterPdt;
      m_unregisterUdtDelegate = UnregisterUdt;
      m_removeSvDelegate = RemoveSv;

      m_queryCapabilitiesDelegate = QueryCapabilities;
      m_queryCurrentLanguageDelegate = QueryCurrentLanguage;

      m_getMultiPaApiVersionDelegate = GetMultiPaApiVersion;

      //Store callback delegates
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

      // The setters' return values are not examined, so Init completes the same way whatever the
      // native side reports.
      SetIntelMultiPaSetupProxyGetMultiPaApiVersionDelegate(m_getMultiPaApiVersionDelegate);
    }

    /// <summary>
    /// Dispose process proxy.
    /// </summary>
    public void Dispose()
    {
      //Unassign callback delegates
      SetIntelMultiPaSetupProxyAssistantSubscribeDelegate(null);
      // Passing null clears each native slot. The delegate fields stay set, so the old delegates
      // remain reachable until this object itself is collected.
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
    }

    /// <summary>
    /// _vendorAcronym is read as a null-terminated UTF-16 string; a zero pointer yields a null
    /// string, which is passed on to the proxy.
    /// </summary>
    private uint AssistantSubscribe(Guid _appGuid, IntPtr _vendorAcronym, uint _appLanguage)
    {
      String vendorAcronym = Marshal.PtrToStringUni(_vendorAcronym);
      return m_intelMultiPaSetupProxy.AssistantSubscribe(_appGuid, vendorAcronym, _appLanguage);
    }

    private void AssistantUnsubscribe(Guid _appGuid)
    {
      m_intelMultiPaSetupProxy.AssistantUnsubscribe(_appGuid);
    }

    /// <summary>
    /// Handlers that take no string arguments pass their values straight through and return the
    /// proxy's status code as is.
    /// </summary>
    private uint RegisterPdt(Guid _appGuid, uint _flags)
    {
      return m_intelMultiPaSetupProxy.RegisterPdt(_appGuid, _flags);
    }

    /// <summary>
    /// Both pointers are copied into managed strings before the call, so the proxy never reads
    /// native memory. A zero _reserved pointer arrives at the proxy as null.
    /// </summary>
    private uint RegisterUdt(Guid _appGuid, uint /*DWORD*/ _udtModelIdentifier, IntPtr _phraseModelPath, IntPtr _reserved, uint /*DWORD*/ _flags)
    {
      String phraseModelPath = Marshal.PtrToStringUni(_phraseModelPath);
      String reserved = Marshal.PtrToStringUni(_reserved);
      return m_intelMultiPaSetupProxy.RegisterUdt(_appGuid, _udtModelIdentifier, phraseModelPath, reserved, _flags);
    }

    /// <summary>
    /// The two identifiers pass through unchanged, and only the path and reserved pointers are
    /// converted to managed strings.
    /// </summary>
    private uint AddSv(Guid _appGuid, uint /*DWORD*/ _udtModelIdentifier, uint /*DWORD*/ _svModelIdentifier, IntPtr _svModelPath, IntPtr _reserved)
    {
      String svModelPath = Marshal.PtrToStringUni(_svModelPath);
      String reserved = Marshal.PtrToStringUni(_reserved);
      return m_intelMultiPaSetupProxy.AddSv(_appGuid, _udtModelIdentifier, _svModelIdentifier, svModelPath, reserved);
    }

    private uint UnregisterPdt(Guid _appGuid)
    {
      return m_intelMultiPaSetupProxy.UnregisterPdt(_appGuid);
    }

    private uint UnregisterUdt(Guid _appGuid, uint /*DWORD*/ _udtModelIdentifier)
    {
      return m_intelMultiPaSetupProxy.UnregisterUdt(_appGuid, _udtModelIdentifier);
    }

    private uint RemoveSv(Guid _appGuid, uint /*DWORD*/ _udtModelIdentifier, uint /*DWORD*/ _svModelIdentifier)
    {
      return m_intelMultiPaSetupProxy.RemoveSv(_appGuid, _udtModelIdentifier, _svModelIdentifier);
    }

    /// <summary>
    /// Handles two kinds of call. With a count of 0 it acts as a size query: the proxy can report a
    /// count back through the ref parameter, and nothing is written to _supportedLanguages. With a
    /// nonzero count, the caller's buffer receives the language values when the proxy returns 0.
    /// </summary>
    private uint QueryCapabilities(IntPtr _vendorAcronym, ref UInt16 _numberOfSupportedLanguages, IntPtr _supportedLanguages)
    {
      uint rc = 0;
      UInt32[] supportedLanguages = null;

      //In case this is query call, _supportedLanguages is NULL so we cannot marshal the information
      bool query = true;
      // For example, a count of 3 marks a filling call and allocates three slots, while a count of
      // 0 keeps the array null and query set to true.
      if (_numberOfSupportedLanguages > 0)
      {
        query = false;
        supportedLanguages = new UInt32[_numberOfSupportedLanguages];
      }

      String vendorAcronym = Marshal.PtrToStringUni(_vendorAcronym);
      // Because supportedLanguages is passed as out, the proxy supplies the final array. The
      // length copied back therefore comes from the proxy's array, not from the allocation above.
      rc = m_intelMultiPaSetupProxy.QueryCapabilities(vendorAcronym, ref _numberOfSupportedLanguages, out supportedLanguages);

      //Marshal languages if it's valid operation
      if (!query && rc == 0)
      {
        // Marshal.Copy has no uint[] overload, so each element is cast to int, which keeps the
        // same bits in an unchecked context. For example, 0x80000000 becomes -2147483648 but is
        // written as the same four bytes. The caller's buffer must hold supportedLanguages.Length
        // 32-bit entries.
        Marshal.Copy(Array.ConvertAll(supportedLanguages, delegate (uint element) { return (int)element; }), 0, _supportedLanguages, supportedLanguages.Length);
      }

      return rc;
    }

    /// <summary>
    /// The proxy writes both values through the ref parameters, so they go straight back to the
    /// native caller's variables.
    /// </summary>
    private uint QueryCurrentLanguage(ref UInt32 _currentLanguage, ref UInt16 _numberOfActivePas)
    {
      return m_intelMultiPaSetupProxy.QueryCurrentLanguage(ref _currentLanguage, ref _numberOfActivePas);
    }

    /// <summary>
    /// Queries the current MultiPA API version.
    /// </summary>
    private void GetMultiPaApiVersion(out uint _major, out uint _minor)
    {
      // The major and minor numbers are set by the proxy and returned to the native caller through
      // the out parameters.
      m_intelMultiPaSetupProxy.GetMultiPaApiVersion(out _major, out _minor);
    }
  }
}
