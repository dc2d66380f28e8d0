/*
 * Declares lower-level detection verification calls that return uint status codes and take
 * explicit structure or buffer sizes, unlike the bool-returning client wrapper. Initialization
 * takes a config header plus an array of detector engine infos.
 */
namespace MiteRia.DetectionVerification
{
    using System;

    public interface IDvdMethodsWrapper
    {
        void InitializeWithConfig(DvdTypes.Calrino_DV_Init_Config_Header _configHeader, DvdTypes.Calrino_DV_Detector_Engine_Info[] _detEngineInfo);

        void Cleanup();

        uint SetStreamFormat(DvdTypes.Calrino_DV_Stream_Info _streamInfo, uint _size);

        uint SetArmed(DvdTypes.Calrino_DV_Arm_Configuration _configuration, uint _size);

        uint Verify(IntPtr _inputBuffer, uint _inputBufferSize, ref DvdTypes.Calrino_DV_Detector_Status _outputStatus, uint _outputBufferSize, ref uint _bytesReturned);

        void Reset();

        uint SetParameter(byte[] _setParameter, uint _size);

        /// <summary>
        /// GetParameter takes both input and output buffer sizes and reports the bytes written
        /// through _bytesReturned.
        /// </summary>
        uint GetParameter(DvdTypes.Calrino_DV_Parameter_Info _parameterInfo, uint _inputBufferSize, ref byte[] _outputBuffer, uint _outputBufferSize, ref uint _bytesReturned);
    }
}
