/*
 * Contract for a disposable farfield client. A DLL is loaded by name, and WoV, reference and PP
 * configurations are passed as bytes. Verify checks input data and fills a status the caller
 * passes by ref; the other calls return ulong codes.
 */
using System;
using MiteRia.ControlModuleWrapper.Farfield;

namespace MiteRia.ControlModuleWrapper
{
    public interface IFarfieldClient : IDisposable
    {
        void LoadFfDll(string _dllName);
        ulong UpdateWovConfiguration(byte[] _configurationData);
        ulong UpdatePpConfiguration(DvPpConfig _config, byte[] _blob = null);
        ulong UpdateReferenceWovConfiguration(byte[] _configurationData);
        ulong Verify(byte[] _dataIn, ref DvVerifyStatus _verifyStatus);
        void Reset();
    }
}
