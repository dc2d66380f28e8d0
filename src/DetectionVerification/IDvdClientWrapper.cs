/*
 * Declares a detection verification client: initialize, set the stream format, arm with a
 * configuration, then verify input buffers into a detector status with a returned byte count.
 * Reset and parameter get and set complete it, and all members but Reset report success as a bool.
 */
namespace MiteRia.DetectionVerification
{
    using System;

    public interface IDvdClientWrapper : IDisposable
    {
        bool Initialize();

        bool SetStreamFormat(DvdTypes.Calrino_DV_Stream_Info _streamInfo);

        bool SetArmed(DvdTypes.Calrino_DV_Arm_Configuration _configuration);

        bool Verify(IntPtr _inputBuffer, uint _inputBufferSize, ref DvdTypes.Calrino_DV_Detector_Status _outputStatus, ref uint _bytesReturned);

        void Reset();

        bool SetParameter(DvdTypes.Calrino_DV_Set_Parameter _setParameter);

        bool GetParameter(DvdTypes.Calrino_DV_Parameter_Info _parameterInfo, ref byte[] _outputBuffer);
    }
}
