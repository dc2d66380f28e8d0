using System;
using System.Collections.Generic;
using System.Linq;
using FenmeDor.DataTypes;
using MiteRia.Proxy.AcaProxy;

namespace MiteRia.Aca.AcaDetectorDll
{
    /// <summary>
    /// Contract over a detector library; every call except GetCaps takes the module GUID so the
    /// library can reject a module it does not own.
    /// </summary>
    public interface IAcaDetectorDllApi
    {
        /// <summary>
        /// Gets a list of all supported acoustical event IDs , _acaSoundsList needs to be pre-allocated
        /// by the caller. The higher SW layer (PA) would be required to call this function twice. The first call would be to populate number of sounds field.
        /// After PA layer allocates the variable length _acaSoundsList, API function will be re-called to populate the remaining members of the sound structures.
        /// See example below:
        /// 1. AcaApi.AcaDetectorGetCaps(out _acaSoundsList)
        /// 2. Use the captured _acaSoundsList.uintNumberOfSounds to allocate _acaSoundList
        /// 3. AcaApi.AcaDetectorGetCaps(out _acaSoundsList);
        /// On successful retrieval, function returns AcaStatusSuccess,
        /// AcaStatusIncorrectModuleId - in case firmware module ID of the API do not match, or
        /// AcaStatusError. - on internal error conditions.
        /// </summary>
        AcaStatus ACADetectorGetCaps(out AcaSoundList _acaSoundsList);

        /// <summary>
        /// Retrieves fw module Id. Returns AcaStatusSuccess if firmware module Id is retrieved successfully.
        /// Input parameters:
        /// _moduleId - ACA module ID has to a set to pre-selected GUID.The input GUID will be vetted against this library’s internal GUID and will return error if the two do not match.
        /// _acaSoundList - is as follows:
        /// uintNumberOfSounds: Number of supported sounds Ids
        /// aguidSoundIds: List of supported sounds Ids.
        /// On execution, if PA expects other custom data in addition to keyphrase and command, it sets numConfigBlobs variable in acaConfBlobList to non-zero. API would then return a buffer and populate ppConfigData that has number of blobs specified by the developer. These blobs are custom data (like adaptation data if customer wants to pass some. It’s upto the developer to use or ignore these custom blobs.
        /// The ppAcaConfBlobList list has number of <Configblob>s equal to numConfigBlobs. Each <Configblob> is a structure specified as follows:
        /// guidBlobType is a GUID and tells the developer what type of blob is passed.
        /// cbBlobSize in bytes indicates the size of the blob.
        /// pBlob is the start memory location of this blob.
        /// </summary>
        AcaStatus ACADetectorBuildArmingData(Guid _moduleId, AcaSoundList _acaSoundList,
            out AcaConfBlobList _acaConfBlobList);

        /// <summary>
        /// _bufferSize : size of the notification data from the firmware, including PCs 
        /// _buffer[] : buffer holding notification data block from the firmware, including PCs 
        /// On successful completion of this verification PA module can build action
        /// on the passed data.
        /// API returns AcaStatusSuccess for successful verification. Return connotes
        /// that a detection has indeed been verified. It also returns detection start pc, end pc and timestamps (microsecond). If more events are found, the data buffer is expected to be of _bufferSize = 96 bytes + System.sizeOf(detection_data). PA layer is required to  return the heap space as soon as it is done with the action.
        /// AcaStatusIncorrectModuleId - in case firmware module ID of the API do not match,
        /// AcaStatusDetectionVerificationFailed - in case the passed data is not verified
        /// as an acoustical detection,
        /// AcaStatusMoreEventsFound - when the buffer is exhausted for number of events
        /// AcaStatusBufferNotInitialized - if _buffer is NULL
        /// AcaStatusBufferTooSmall - if _bufferSize is less than system.sizeof(detectiondata)
        /// AcaStatusError. - on internal error conditions.
        /// </summary>
        AcaStatus ACADetectorVerifyDetection(Guid _moduleId, uint _bufferSize, byte[] _buffer, out ulong _startPcValue,
            out ulong _endPcValue, out AcaDetection _acaDetectionData);

        /// <summary>
        /// _moduleId - firmware module ID is preselected. This module is required to verify
        /// if the input GUID matches to its own GUID before responding with major and minor API versions.
        /// _major - returned field populated by the module.
        /// _minor - returned field populated by the module.
        /// </summary>
        void GetAcaDetectorApiVersion(Guid _moduleId, out uint _major, out uint _minor);

        /// <summary>
        /// versionMajor – Major part of the version
        /// versionMinor – Minor part of the version
        /// API version = X.Y.Z or X.Y.Z.W
        /// where X = versionMajor, Y = versionMinor, 
        /// Z – build number (returned versionBuild – optional) and 
        /// W – revision  – revision of the API (returned versionRevision).
        /// </summary>
        void GetLibraryVersion(Guid _moduleId, out uint _major, out uint _minor, out uint _build, out uint _revision);
    }
}
