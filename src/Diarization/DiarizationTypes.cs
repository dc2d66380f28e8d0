/*
 * Defines the data passed to and from a diarization module: input parameters, a time segment, a
 * per-speaker result and a success or failure code. The two structs marked Pack = 1 have
 * sequential, unpadded layout, so their field order and sizes set the exact memory layout.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteRia.Diarization
{
   public class DiarizationTypes
   {
      // Structs
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct DiarizationParameters
      {
         public int SamplingRate;
         public int InputChannelCount;
      }
      [StructLayout(LayoutKind.Sequential, Pack = 1)]
      public struct DiarizationModuleSegment
      {
         public UInt64 Start;
         public UInt64 End;
      }

      /// <summary>
      /// This struct has no StructLayout attribute, so it gets the C# default of sequential layout.
      /// When marshalled, its bool field uses the 4-byte default.
      /// </summary>
      public struct DiarizationModuleResult
      {
         /* signal identified knownspeaker (end of sid_known_speaker_id_state)*/
         public bool SidKnownSpeaker;
         /* anchored speaker id */
         public uint SpeakerId;
         /* identified speaker segment */
         public DiarizationModuleSegment Segment;
         /* Channel Id */
         public uint ChannelId;
         /* Ptr to audio buffer */
         public IntPtr AudioBuffer;
         /* number of samples in keyword buffer */
         public int NSamples;
         /// <summary>
         /// Prints every field except AudioBuffer, giving the segment as its Start and End values.
         /// </summary>
         public override string ToString()
         {
            return $"Sid Known Speaker Id: {SidKnownSpeaker} " +
            $"Speaker Id: {SpeakerId} " +
            $"Segment start: {Segment.Start} " +
            $"Segment end: {Segment.End} " +
            $"ChannelId: {ChannelId} " +
            $"NSamples {NSamples}";
         }

      }
      // Enums
      public enum DiarizationReturnValue
      {
         DIARIZATION_SUCCESS = 0,
         DIARIZATION_FAILURE = 1,
      }
   }
}
