/*
 * Represents one loaded detector library, identified by DllPath; it is disposable so that
 * library's resources can be released. The capability, arming and verification calls have the same
 * signatures as in IAcaDetectorDllApi.
 */
using System;
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaDetectorDll
{
    public interface IAcaDetectorDllClientWrapper : IDisposable
    {
        string DllPath { get; }

        AcaStatus ACADetectorGetCaps(out AcaSoundList _acaSoundsList);
        AcaStatus ACADetectorBuildArmingData(Guid _moduleId, AcaSoundList _acaSoundList, out AcaConfBlobList _acaConfBlobList);
        AcaStatus ACADetectorVerifyDetection(Guid _moduleId, uint _bufferSize, byte[] _buffer, out ulong _startPcValue, out ulong _endPcValue, out AcaDetection _acaDetectionData);
        /// <summary>
        /// The two version queries take no module ID, unlike the matching IAcaDetectorDllApi
        /// methods.
        /// </summary>
        void GetAcaDetectorApiVersion(out uint _major, out uint _minor);
        void GetLibraryVersion(out uint _major, out uint _minor, out uint _build, out uint _revision);
    }
}
