/*
 * Declares a COM-visible interface, under a fixed GUID, for subscribing assistants and registering
 * their keyword models. An application GUID identifies the assistant in subscribe, registration
 * and removal calls, and UDT and SV models are further addressed by numeric identifiers.
 * Capability and language queries take ref counts alongside their results, and most calls return a
 * uint status.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy
{
    [ComVisible(true)]
    [Guid("4F67D9AB-8F6B-47B3-AEC7-15C9DF7A6FCC")]
    public interface IIntelMultiPaSetupProxy
    {
        uint AssistantSubscribe(Guid _appGuid, string _vendorAcronym, uint _appLanguage);

        void AssistantUnsubscribe(Guid _appGuid);

        uint RegisterPdt(Guid _appGuid, uint _flags);

        uint RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved, uint _flags);

        uint AddSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier, string _svModelPath, string _reserved);

        uint UnregisterPdt(Guid _appGuid);

        uint UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier);

        uint RemoveSv(Guid _appGuid, uint _udtModelIdentifier, uint _svModelIdentifier);

        uint QueryCapabilities(string _vendorAcronym, ref ushort _numberOfSupportedLanguages, out uint[] _supportedLanguages);

        uint QueryCurrentLanguage(ref uint _currentLanguage, ref ushort _numberOfActivePas);

        void GetMultiPaApiVersion(out uint _major, out uint _minor);
    }
}
