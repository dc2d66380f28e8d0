/*
 * Declares the COM-visible contract that the RPC proxy forwards each native setup call to, keyed
 * mostly by app guid. Most members return a uint status, and the proxy treats 0 as success.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy.MulitPaSetupProxy
{
    [Guid("4F67D9AB-8F6B-47B3-AEC7-15C9DF7A6FCC")]
    [ComVisible(true)]
    public interface IIntelMultiPaSetupProxy
    {
        UInt32 AssistantSubscribe(Guid _appGuid, string _vendorAcronym, UInt32 _appLanguage);

        void AssistantUnsubscribe(Guid _appGuid);

        UInt32 RegisterPdt(Guid _appGuid, UInt32 _flags);

        UInt32 RegisterUdt(Guid _appGuid, UInt32 _udtModelIdentifier, string _phraseModelPath, string _reserved, UInt32 _flags);

        UInt32 AddSv(Guid _appGuid, UInt32 _udtModelIdentifier, UInt32 _svModelIdentifier, string _svModelPath, string _reserved);

        UInt32 UnregisterPdt(Guid _appGuid);

        UInt32 UnregisterUdt(Guid _appGuid, UInt32 _udtModelIdentifier);

        UInt32 RemoveSv(Guid _appGuid, UInt32 _udtModelIdentifier, UInt32 _svModelIdentifier);

        /// <summary>
        /// The count is in-out: it carries the array's capacity in and the number of languages out.
        /// The array travels as a VT_UI4 SAFEARRAY both ways and is null when the native caller
        /// gave no buffer.
        /// </summary>
        UInt32 QueryCapabilities(string _vendorAcronym, ref UInt16 _numberOfSupportedLanguages, [In][Out][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)] ref UInt32[] _supportedLanguages);

        UInt32 QueryCurrentLanguage(ref UInt32 _currentLanguage, ref UInt16 _numberOfActivePas);

        void GetMultiPaApiVersion(out UInt32 _major, out UInt32 _minor);

        UInt32 SetParameter(Guid _appGuid, UInt32 _parameterId, UInt32 _reserved, bool _nonVolatile, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]byte[] _parameterValue);

        /// <summary>
        /// Uses the same in-out pattern with bytes: _parameterSize carries the buffer size in and
        /// the value's size out, and the array may be null.
        /// </summary>
        UInt32 GetParameter(Guid _appGuid, UInt32 _parameterId, UInt32 _reserved, [In][Out][MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)] ref byte[] _parameterValue, ref UInt32 _parameterSize);
    }
}
