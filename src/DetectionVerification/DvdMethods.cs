/*
 * Declares the native entry points of DetectionVerificationDrv.dll as static P/Invoke methods,
 * which DvdMethodsWrapper forwards to one for one. Each method binds to its export by an explicit
 * EntryPoint name, so renaming a C# method does not change which export it calls.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.DetectionVerification
{
   public class DvdMethods
   {
      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "InitializeWithConfig")]
      public static extern void InitializeWithConfig(
         DvdTypes.Calrino_DV_Init_Config_Header _configHeader,
         DvdTypes.Calrino_DV_Detector_Engine_Info[] _detEngineInfo);

      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "Cleanup")]
      public static extern void Cleanup();

      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "SetStreamFormat")]
      public static extern UInt32 SetStreamFormat(
         DvdTypes.Calrino_DV_Stream_Info _streamInfo,
         UInt32 _size);

      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "SetArmed")]
      public static extern UInt32 SetArmed(
         DvdTypes.Calrino_DV_Arm_Configuration _configuration,
         UInt32 _size);

      /// <summary>
      /// The input comes in as an unmanaged pointer plus its byte size. The status struct and the
      /// byte count are passed by ref so the native side can fill them in.
      /// </summary>
      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "Verify")]
      public static extern UInt32 Verify(
         IntPtr _buffer,
         UInt32 _size,
         ref DvdTypes.Calrino_DV_Detector_Status _outputStatus,
         UInt32 _outputBufferSize,
         ref UInt32 _bytesReturned);

      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "Reset")]
      public static extern void Reset();

      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "SetParameter")]
      public static extern UInt32 SetParameter(
         byte[] _setParameter,
         UInt32 _size);

      /// <summary>
      /// The parameter description goes in by value with its size. The reply is written into the
      /// caller's byte array, within _outputBufferSize, and its length comes back through
      /// _bytesReturned.
      /// </summary>
      [DllImport("DetectionVerificationDrv.dll",
         EntryPoint = "GetParameter")]
      public static extern UInt32 GetParameter(
         DvdTypes.Calrino_DV_Parameter_Info _inputBuffer,
         UInt32 _inputBufferSize,
         Byte[] _outputBuffer,
         UInt32 _outputBufferSize,
         ref UInt32 _bytesReturned);
   }
}
