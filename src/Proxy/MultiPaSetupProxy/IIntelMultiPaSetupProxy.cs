/*
 * Interop proxy contract for assistant subscription, PDT and UDT model registration, SV and SID
 * models, parameters, capability and language queries, and enrollment. Calls are keyed by
 * application Guid except the capability, current language and version queries. Every call returns
 * a uint status except AssistantUnsubscribe and GetMultiPaApiVersion.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy.MultiPaSetupProxy
{
    public interface IIntelMultiPaSetupProxy
    {
        uint AssistantSubscribe(Guid _appGuid, string _vendorAcronym, uint _appLanguage);
        void AssistantUnsubscribe(Guid _appGuid);

        uint RegisterPdt(Guid _appGuid, uint _flags);
        uint RegisterUdt(Guid _appGuid, uint _udtModelIdentifier, string _phraseModelPath, string _reserved, uint _flags);

        /// <summary>
        /// SV models are added under a UDT model identifier, and RemoveSv takes the same identifier
        /// pair.
        /// </summary>
        uint AddSv(
            Guid _appGuid,
            uint _udtModelIdentifier,
            uint _svModelIdentifier,
            string _svModelPath,
            string _reserved);

        uint UnregisterPdt(Guid _appGuid);
        uint UnregisterUdt(Guid _appGuid, uint _udtModelIdentifier);

        uint RemoveSv(
            Guid _appGuid,
            uint _udtModelIdentifier,
            uint _svModelIdentifier);

        /// <summary>
        /// The language array is marshaled as a SAFEARRAY of VT_UI4 in both directions, next to a
        /// ref count of supported languages.
        /// </summary>
        uint QueryCapabilities(
            string _vendorAcronym,
            ref ushort _numberOfSupportedLanguages,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI4)]
            [In, Out]
            ref uint[] _supportedLanguages);

        uint QueryCurrentLanguage(
            ref uint _currentLanguage,
            ref ushort _numberOfActivePas);

        void GetMultiPaApiVersion(out uint _major, out uint _minor);

        /// <summary>
        /// The value crosses as a SAFEARRAY of VT_UI1. GetParameter below marshals its array in and
        /// out, together with a ref size.
        /// </summary>
        uint SetParameter(Guid _appGuid, uint _parameterId, uint _reserved, bool _nonVolatile,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
            byte[] _parameterValue);
        uint GetParameter(Guid _appGuid, uint _parameterId, uint _reserved,
            [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UI1)]
            [In, Out]
            ref byte[] _parameterValue,
            ref uint _parameterSize);

        uint AddSid(Guid _appGuid, uint _modelId);
        uint RemoveSid(Guid _appGuid, uint _modelId);

        uint StartEnrollment(Guid _appGuid, uint _reserved);
        /// <summary>
        /// Unlike SetParameter, the audio bytes carry no SafeArray attribute and their size is
        /// passed explicitly.
        /// </summary>
        uint FeedEnrollmentData(Guid _appGuid, byte[] _utteranceAudioData, uint _utteranceDataSize, uint _utteranceType, string _utteranceTranscript, uint _commandEndFrame);
        uint CompleteEnrollment(Guid _appGuid, uint _modelId);
        uint RemoveEnrollment(Guid _appGuid, uint _modelId);
        uint QueryEnrollmentConfiguration(Guid _appGuid, ref string _configurationDescription);
    }
}
