/*
 * A COM-visible setup proxy through which clients subscribe assistants and register PDT, UDT and
 * SV models. Each changing call first copies the controller's current wake-on-voice configuration
 * into m_temporaryConfiguration and applies one change to that copy. The copy is handed back
 * through UpdateWovConfiguration only when the change succeeds and the copy's UpdateConfiguration
 * returns true. Query calls read the live configuration directly. The static Register and
 * Unregister methods add and remove the registry entries for an out-of-process server under a
 * fixed AppID. Construction and finalization adjust a shared proxy count on ComServer.
 */
using MiteRia.Controllers;
using MiteRia.DataTypes;
using MiteRia.Logger;
using MiteRia.MultiPa;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy
{
    [ClassInterface(ClassInterfaceType.None)]
    [Guid(ClassId)]
    [ComVisible(true)]
    public class IntelMultiPaSetupProxy : IIntelMultiPaSetupProxy
    {
        /// <summary>
        /// The version pair that GetMultiPaApiVersion hands back to clients.
        /// </summary>
        public const uint INTEL_MULTI_PA_SETUP_VERSION_MAJOR = 1;
        public const uint INTEL_MULTI_PA_SETUP_VERSION_MINOR = 1;

        /// <summary>
        /// ClassId is the CLSID set by the Guid attribute. InterfaceId is used only by Unregister,
        /// to delete the interface's registry key.
        /// </summary>
        internal const string ClassId = "014FD11D-1299-48AD-A79E-BC0DF4A1A967";
        internal const string InterfaceId = "4F67D9AB-8F6B-47B3-AEC7-15C9DF7A6FCC";

        /// <summary>
        /// Overwritten with a fresh copy at the start of every changing call.
        /// DoActionAndUpdateConfiguration commits whatever the field holds.
        /// </summary>
        IWovConfiguration m_temporaryConfiguration;
        IControl m_control;
        /// <summary>
        /// Records whether the constructor incremented the proxy count, so the finalizer decrements
        /// only in that case.
        /// </summary>
        bool m_trackProxyCount;

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComRegisterFunction]
        public static void Register(Type _type)
        {
            try
            {
                var appIdGuidStr = new Guid("56C68AD6-D778-4CDA-84A8-71F5C3E2A429").ToString("B");

                // Opens the class's CLSID key for writing. The LocalServer32 default value is set
                // to the executing assembly's path, and AppID links the class to the application
                // entry written below.
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + _type.GUID.ToString("B"), true))
                {
                    using (RegistryKey subKey = key.CreateSubKey("LocalServer32"))
                    {
                        subKey.SetValue("", Assembly.GetExecutingAssembly().Location, RegistryValueKind.String);
                    }
                    key.SetValue("AppID", appIdGuidStr, RegistryValueKind.String); // application id

                    // An existing InprocServer32 key is removed, so the class is registered only
                    // as a local server.
                    using (var inprocServer32 = key.OpenSubKey("InprocServer32"))
                    {
                        if (inprocServer32 != null)
                        {
                            key.DeleteSubKeyTree("InprocServer32");
                        }
                    }
                }

                //guid of registered class has to be listed under AppID's GUID section as local service
                using (RegistryKey appIdSubKey = Registry.ClassesRoot.CreateSubKey("AppID\\" + appIdGuidStr))
                {
                    // LocalService under the AppID names the Windows service that COM starts to
                    // serve the class.
                    appIdSubKey.SetValue("LocalService", "MiteRia", RegistryValueKind.String);
                    appIdSubKey.SetValue("", "MiteRia", RegistryValueKind.String);
                }
            }
            catch (Exception)
            {
                // Any registry failure is logged and rethrown as an ApplicationException, so
                // registration fails as a whole.
                AudioServiceLogger.Instance.LogMessage("Registration of the Intel client proxy module has failed!", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw new ApplicationException("Registration of the Intel client proxy module has failed!");
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [ComUnregisterFunction]
        public static void Unregister(Type _type)
        {
            try
            {
                // The AppID tree is deleted with throwOnMissingSubKey false, so an absent key is
                // ignored. The CLSID and Interface deletions throw if their keys are missing,
                // which lands in the catch.
                Registry.ClassesRoot.DeleteSubKeyTree("AppID\\" + new Guid("56C68AD6-D778-4CDA-84A8-71F5C3E2A429").ToString("B"), false);
                Registry.ClassesRoot.DeleteSubKeyTree("CLSID\\" + _type.GUID.ToString("B"));
                Registry.ClassesRoot.DeleteSubKeyTree("Interface\\" + new Guid(InterfaceId).ToString("B"));
            }
            catch (Exception)
            {
                AudioServiceLogger.Instance.LogMessage("Deregistration of the Intel client proxy module has failed!", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                throw new ApplicationException("Deregistration of the Intel client proxy module has failed!");
            }
        }

        /// <summary>
        /// Parameterless constructor used for COM activation. It counts the proxy and uses the
        /// singleton controller.
        /// </summary>
        public IntelMultiPaSetupProxy() : this(true, null)
        { }

        public IntelMultiPaSetupProxy(bool _trackProxyCount = true, IControl _control = null)
        {
            m_trackProxyCount = _trackProxyCount;
            // A caller can supply its own controller and disable counting; otherwise the shared
            // Control instance is used.
            m_control = _control ?? MiteRia.Controllers.Control.Instance;
            if (m_trackProxyCount)
            {
                ComServer.Instance.IncrementMultiPaProxyCount();
            }
        }
        /// <summary>
        /// The finalizer runs when the garbage collector reclaims the proxy, not when a client
        /// releases it. It decrements only if construction incremented.
        /// </summary>
        ~IntelMultiPaSetupProxy()
        {
            if (m_trackProxyCount)
            {
                ComServer.Instance.DecrementMultiPaProxyCount();
            }
        }

        public uint AssistantSubscribe(Guid _appGuid, [MarshalAs(UnmanagedType.BStr)] string _vendorAcronym, uint _appLanguage)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"AssistantSubscribe: \n\tGuid: {_appGuid}\n\tAcronym: {_vendorAcronym}\n\tLangCode: {_appLanguage}", ServiceLogComponentsMask.AudioService);

            var result = DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.Add(_appGuid, _vendorAcronym, _appLanguage));

            // A repeated subscription of the HW KWS assistant that reports AlreadySubscribed
            // triggers a reset. Every assistant is removed from the copy and HW KWS is added
            // again. For example, with HW KWS and one other assistant subscribed, the copy ends
            // holding only HW KWS.
            if (result == (uint)MultiPaSetupErrorCodes.MultiPaAutoSubscribeAlreadySubscribed
                    && _appGuid == PersonalAssistant.HwkwsAssistant.Id)
            {
                //remove all assistants
                m_temporaryConfiguration.GetPaConfigurations().Select(config => config.Assistant).ToList().ForEach(assistant => m_temporaryConfiguration.Remove(assistant.Id));

                //re-add hwkws
                result = (uint)m_temporaryConfiguration.Add(_appGuid, _vendorAcronym, _appLanguage);

                // On success, the language priority is handled and the reset copy is committed.
                // The value returned is the re-add result, not the commit outcome.
                if (result == (uint)MultiPaSetupErrorCodes.MultiPaSuccess)
                {
                    DoActionAndUpdateConfiguration(() =>
                    {
                        m_control.HandleHwkwsLanguagePriority();
                    });
                }
            }

            return result;
        }

        public void AssistantUnsubscribe(Guid _appGuid)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"AssistantUnsubscribe: \n\tGuid: {_appGuid}", ServiceLogComponentsMask.AudioService);

            // The Action overload wraps the removal as a success, so the copy is always committed
            // when UpdateConfiguration agrees. Any failure is not reported to the caller.
            DoActionAndUpdateConfiguration(() =>
            {
                m_temporaryConfiguration.Remove(_appGuid);
            });
        }

        public uint RegisterPdt(Guid _appGuid, uint _flags)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"RegisterPdt: \n\tGuid: {_appGuid}\n\tFlags: {_flags}", ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.RegisterPdt(_appGuid, _flags));
        }

        public uint RegisterUdt(Guid _appGuid, [MarshalAs(UnmanagedType.U4)] uint _udtModelIdentifier, [MarshalAs(UnmanagedType.LPWStr)] string _phraseModelPath, [MarshalAs(UnmanagedType.LPWStr)] string _reserved, uint _flags)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"RegisterUdt: \n\tGuid: {_appGuid}\n\tUdtId: {_udtModelIdentifier}\n\tUdtModelPath: {_phraseModelPath}\n\tReserved: {_reserved}\n\tFlags {_flags}", ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.RegisterUdt(_appGuid, _udtModelIdentifier, _phraseModelPath, _reserved, _flags));
        }

        public uint AddSv(Guid _appGuid, [MarshalAs(UnmanagedType.U4)] uint _udtModelIdentifier, [MarshalAs(UnmanagedType.U4)] uint _svModelIdentifier, [MarshalAs(UnmanagedType.LPWStr)] string _svModelPath, [MarshalAs(UnmanagedType.LPWStr)] string _reserved)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"AddSv: \n\tGuid: {_appGuid}\n\tUdtId: {_udtModelIdentifier}\n\tSvId: {_svModelIdentifier}\n\tSvModelPath: {_svModelPath}\n\tReserved: {_reserved}", ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.AddSv(_appGuid, _udtModelIdentifier, _svModelIdentifier, _svModelPath, _reserved));
        }

        public uint UnregisterPdt(Guid _appGuid)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"UnregisterPdt: \n\tGuid: {_appGuid}", ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.UnregisterPdt(_appGuid));
        }

        public uint UnregisterUdt(Guid _appGuid, [MarshalAs(UnmanagedType.U4)] uint _udtModelIdentifier)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"UnregisterUdt: \n\tGuid: {_appGuid}\n\tUdtId: {_udtModelIdentifier}", ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.UnregisterUdt(_appGuid, _udtModelIdentifier));
        }

        public uint RemoveSv(Guid _appGuid, [MarshalAs(UnmanagedType.U4)] uint _udtModelIdentifier, [MarshalAs(UnmanagedType.U4)] uint _svModelIdentifier)
        {
            m_temporaryConfiguration = m_control.GetWovConfiguration().Copy();

            AudioServiceLogger.Instance.LogInfoMessage($"RemoveSv: \n\tGuid: {_appGuid}\n\tUdtId: {_udtModelIdentifier}\n\tSvId: {_svModelIdentifier}", ServiceLogComponentsMask.AudioService);

            return DoActionAndUpdateConfiguration(() => m_temporaryConfiguration.RemoveSv(_appGuid, _udtModelIdentifier, _svModelIdentifier));
        }

        public uint QueryCapabilities([MarshalAs(UnmanagedType.BStr)] string _vendorAcronym, [MarshalAs(UnmanagedType.U2)] ref ushort _numberOfSupportedLanguages, [MarshalAs(UnmanagedType.SafeArray)]out uint[] _supportedLanguages)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"QueryCapabilities: \n\tVendorAcronym: {_vendorAcronym}\n\tNumberOfSupportedLang: {_numberOfSupportedLanguages}", ServiceLogComponentsMask.AudioService);

            // Queries run against the live configuration, with no copy and no commit.
            return (uint)m_control.GetWovConfiguration().QueryCapabilities(_vendorAcronym, ref _numberOfSupportedLanguages, out _supportedLanguages);
        }

        public uint QueryCurrentLanguage([MarshalAs(UnmanagedType.U4)] ref uint _currentLanguage, [MarshalAs(UnmanagedType.U2)] ref ushort _numberOfActivePas)
        {
            AudioServiceLogger.Instance.LogInfoMessage("QueryCurrentLanguage.", ServiceLogComponentsMask.AudioService);

            return (uint)m_control.GetWovConfiguration().QueryCurrentLanguage(ref _currentLanguage, ref _numberOfActivePas);
        }

        public void GetMultiPaApiVersion([MarshalAs(UnmanagedType.U4)] out uint _major, [MarshalAs(UnmanagedType.U4)] out uint _minor)
        {
            _major = INTEL_MULTI_PA_SETUP_VERSION_MAJOR;
            _minor = INTEL_MULTI_PA_SETUP_VERSION_MINOR;

            AudioServiceLogger.Instance.LogInfoMessage($"Intel MultiPa API version: {_major}.{_minor}.", ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Runs a change against m_temporaryConfiguration and commits it to the controller only on
        /// success. It returns the action's own error code, MultiPaInternalError, or
        /// MultiPaSuccess.
        /// </summary>
        uint DoActionAndUpdateConfiguration(Func<MultiPaSetupErrorCodes> _action)
        {
            var result = _action.Invoke();
            // A failed action returns its code at once, and the controller keeps its current
            // configuration.
            if (result != MultiPaSetupErrorCodes.MultiPaSuccess)
            {
                return (uint)result;
            }

            // UpdateConfiguration must succeed before the copy replaces the live configuration. If
            // it returns false, the controller is left untouched and the caller receives
            // MultiPaInternalError.
            if (m_temporaryConfiguration.UpdateConfiguration())
            {
                m_control.UpdateWovConfiguration(m_temporaryConfiguration);
                return (uint)MultiPaSetupErrorCodes.MultiPaSuccess;
            }
            else
            {
                return (uint)MultiPaSetupErrorCodes.MultiPaInternalError;
            }
        }

        /// <summary>
        /// Adapts a change with no status code by treating it as successful. The commit result is
        /// discarded.
        /// </summary>
        void DoActionAndUpdateConfiguration(Action _action)
        {
            DoActionAndUpdateConfiguration(() => {
                _action.Invoke();
                return MultiPaSetupErrorCodes.MultiPaSuccess;
            });
        }
    }
}
