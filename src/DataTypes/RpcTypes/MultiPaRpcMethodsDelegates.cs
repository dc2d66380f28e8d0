/*
 * Declares, as stdcall function pointers, the handlers of the multi-assistant setup API. They
 * cover subscribing an assistant, registering and removing its Pdt, Udt and Sv models, and reading
 * capabilities, the current language, the API version and parameters. Most calls name the
 * assistant by its application GUID, passed by value. Strings such as the vendor acronym and the
 * model paths arrive as raw IntPtr pointers, which the handler must read itself. Two signatures
 * return void and so cannot report a failure; every other one returns a UInt32 status.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes.RpcTypes
{
    // Callbacks of the multi-assistant setup API that RpcServer.dll calls for a client's request.

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 AssistantSubscribeDelegate(Guid _appGuid, IntPtr _vendorAcronym, UInt32 _appLanguage);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void AssistantUnsubscribeDelegate(Guid _appGuid);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 RegisterPdtDelegate(Guid _appGuid, UInt32 _flags);

    /// <summary>
    /// AddSv, RemoveSv and UnregisterUdt also take a _udtModelIdentifier, which ties those calls to
    /// a model registered here.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 RegisterUdtDelegate(Guid _appGuid, UInt32 _udtModelIdentifier, IntPtr _phraseModelPath, IntPtr _reserved, UInt32 _flags);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 AddSvDelegate(Guid _appGuid, UInt32 _udtModelIdentifier, UInt32 _svModelIdentifier, IntPtr _svModelPath, IntPtr _reserved);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 UnregisterPdtDelegate(Guid _appGuid);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 UnregisterUdtDelegate(Guid _appGuid, UInt32 _udtModelIdentifier);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 RemoveSvDelegate(Guid _appGuid, UInt32 _udtModelIdentifier, UInt32 _svModelIdentifier);

    /// <summary>
    /// _numberOfSupportedLanguages is passed by pointer, so the handler can read it and write a
    /// count back alongside the raw _supportedLanguages pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 QueryCapabilitiesDelegate(IntPtr _vendorAcronym, ref UInt16 _numberOfSupportedLanguages, IntPtr _supportedLanguages);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 QueryCurrentLanguageDelegate(ref UInt32 _currentLanguage, ref UInt16 _numberOfActivePas);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void GetMultiPaApiVersionDelegate(out UInt32 _major, out UInt32 _minor);

    /// <summary>
    /// _nonVolatile marshals as a 4-byte BOOL. The value arrives as a raw pointer together with its
    /// size in bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 SetMultiPaParameterDelegate(Guid _appGuid, UInt32 _parameterId, UInt32 _reserved, bool _nonVolatile, IntPtr _parameterValue, UInt32 _parameterSize);

    /// <summary>
    /// _parameterSize is passed by pointer, so the handler can read the size given for
    /// _parameterValue and write back the size it actually used.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate UInt32 GetMultiPaParameterDelegate(Guid _appGuid, UInt32 _parameterId, UInt32 _reserved, IntPtr _parameterValue, ref UInt32 _parameterSize);
}
