using System;
using System.Linq;

// DLL functions need to know we're using their DvdTypes vs ones from
// other DVDs. It clashes weirdly in tests if we bring these in otherwise.
using static MiteRia.DetectionVerification.DvdTypes;

namespace MiteRia.DetectionVerification
{
   /// <summary>
   /// Simple class forwarding each call to the native
   /// functions declared in DvdMethods.
   /// </summary>
   public class DvdMethodsWrapper : IDvdMethodsWrapper
   {
      /// <summary>
      /// Each method only forwards to DvdMethods, so tests can replace the native driver through
      /// IDvdMethodsWrapper.
      /// </summary>
      public void InitializeWithConfig(Calrino_DV_Init_Config_Header _configHeader, Calrino_DV_Detector_Engine_Info[] _detEngineInfo)
      {
         DvdMethods.InitializeWithConfig(_configHeader, _detEngineInfo);
      }

      public void Cleanup()
      {
         DvdMethods.Cleanup();
      }

      public uint SetStreamFormat(Calrino_DV_Stream_Info _streamInfo, uint _size)
      {
         return DvdMethods.SetStreamFormat(_streamInfo, _size);
      }

      public uint SetArmed(Calrino_DV_Arm_Configuration _configuration, uint _size)
      {
         return DvdMethods.SetArmed(_configuration, _size);
      }

      public uint Verify(IntPtr _buffer, uint _size, ref Calrino_DV_Detector_Status _outputStatus, uint _outputBufferSize, ref uint _bytesReturned)
      {
         return DvdMethods.Verify(_buffer, _size, ref _outputStatus, _outputBufferSize, ref _bytesReturned);
      }

      public void Reset()
      {
         DvdMethods.Reset();
      }

      public uint SetParameter(Byte[] _buffer, uint _size)
      {
         return DvdMethods.SetParameter(_buffer, _size);
      }

      /// <summary>
      /// The output array is passed by reference for the interface but not reassigned, so callers
      /// must allocate it with at least _outputBufferSize bytes beforehand.
      /// </summary>
      public uint GetParameter(Calrino_DV_Parameter_Info _parameterInfo, uint _inputBufferSize, ref Byte[] _outputBuffer, uint _outputBufferSize, ref uint _bytesReturned)
      {
         return DvdMethods.GetParameter(_parameterInfo, _inputBufferSize, _outputBuffer, _outputBufferSize, ref _bytesReturned);
      }
   }
}
