using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MiteRia.Detector;

namespace MiteRia.DetectionVerification
{
    public class DvdTypes 
    {
        public enum DvdParameters
        {
            SupportedDetectors = 0
        }

        // special class, because pragma pack does not work with attributes in case
        // of Guid type
        public class DvdConstants
        {
            public const uint ParameterInfoVersion = 1;
            /// <summary>
            /// This module id is fixed, and the firmware matches parameter routing against these
            /// exact bytes.
            /// </summary>
            public static Guid DvdId { get; } = new Guid (0xFC7C335A, 0x1EA8, 0x4132, 0x98, 0x0B,
                                                          0x5C, 0x9C, 0x0C, 0x13, 0x13, 0x96 );
            // timeout 2000 ms for arm setting, verification and streaming start
            public const uint DvdVerifyTimeoutMs = 2000;
        }

        #region DVD set parameters - structs 
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Calrino_DV_Arm_Configuration 
        {
            [MarshalAs(UnmanagedType.Struct)]
            public Guid EventId;

            [MarshalAs(UnmanagedType.U4)]
            public uint Arm;

            public override string ToString()
            {
                return string.Format("Event id: {0}, arm: {1}.", EventId, Arm);
            }
        }

        // CSEDVD_Str_Stream_Info
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Calrino_DV_Stream_Info 
        {
            //CSE stream format (in this case - input stream). Tells DSP how many samples per frame, 
            // bits per point, how many samples per second there will be - parameters to stay constant 
            // during a particular recording session because this structure is only sent once.
            public CalrinoAudioTypes.WaveFormatExtensible InputStreamFormat;

            // How many channels in reference input stream
            [MarshalAs(UnmanagedType.U2)]
            public ushort ReferenceChannelsCount;

            //returns string of all the parameters
            public override string ToString()
            {
                return string.Format("{0}, ReferenceChannelsCount: {1} ", InputStreamFormat, ReferenceChannelsCount);
            }
        }

        // CSI_Parameter_Info_T
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Calrino_DV_Parameter_Info
        {
            // The version number for this parameter, currently equal to kcParameterInfoVersion
            [MarshalAs(UnmanagedType.U4)]
            public uint Version;

            // The unique id for the module that this parameter belongs to, this is
            // how the firmware knows the parameter's AFPM module.
            [MarshalAs(UnmanagedType.Struct)]
            public Guid ModuleId;

            // The identifier inside the module that describes the function of the parameter
            [MarshalAs(UnmanagedType.U4)]
            public uint ParameterId;

            /// <summary>
            /// Binary serialization of parameter info structure
            /// </summary>
            /// <returns> serialized binary data as byte buffer</returns>
            public byte[] ToByteArray()
            {
                var byteBuffer = new List<byte>(); 
                // Fields are written in declaration order with no padding, 4 + 16 + 4 = 24 bytes,
                // so the order must match the packed layout the firmware reads.
                byteBuffer.AddRange(BitConverter.GetBytes(this.Version));
                // Guid.ToByteArray writes its first three fields little-endian, which matches the
                // in-memory layout of a Guid on Windows.
                byteBuffer.AddRange(this.ModuleId.ToByteArray());
                byteBuffer.AddRange(BitConverter.GetBytes(this.ParameterId));
                return byteBuffer.ToArray();
            }
        }

        //! Parameters can only be up to 4096 bytes in size
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct Calrino_DV_Set_Parameter
        {
            public Calrino_DV_Parameter_Info ParameterInfo;
            // The size in bytes of the Data Buffer
            [MarshalAs(UnmanagedType.U4)]
            public uint ParameterDataSize;
            // The parameter value
            public byte[] ParameterData;

            /// <summary>
            /// Binary serialization of the structure
            /// </summary>
            /// <returns> serialized binary data as byte buffer</returns>
            public byte[] ToByteArray()
            {
                // Layout is the 24-byte parameter info, then the 4-byte size, then the data bytes;
                // for 8 data bytes the result is 36 bytes.
                var byteBuffer = new List<byte>();
                byteBuffer.AddRange(this.ParameterInfo.ToByteArray());
                // ParameterDataSize is written as given and is not checked against
                // ParameterData.Length, so callers must keep the two equal.
                byteBuffer.AddRange(BitConverter.GetBytes(this.ParameterDataSize));
                // AddRange throws if ParameterData is null, so even a zero-size parameter needs an
                // empty array.
                byteBuffer.AddRange(this.ParameterData);
                return byteBuffer.ToArray();
            }
        }

        // CSEDVD_Str_Output_Buffer
        //! Parameters can only be up to 4096 bytes in size
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct ParameterOutputBuffer
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint ParameterDataSize;
            // Parameter value/buffer
            public byte[] ParameterData;

            /// <summary>
            /// Constructor for an uninitialized buffer
            /// </summary>
            /// <param name="_dataSize"> requested size of an empty buffer</param>
            public ParameterOutputBuffer(uint _dataSize)
            {
                this.ParameterDataSize = _dataSize;
                this.ParameterData = new byte[_dataSize];
            }
            /// <summary>
            /// Constructor for a unsigned char* buffer that comes as a return value
            /// from a Feature Request operation.
            /// The Exchange layer returns a buffer with the size of hardcoded CALRINO_FR_MAX_OUTPUT_SIZE. 
            /// Needs to be converted to actual size. The actual size is returned in the first
            /// 4 bytes of the buffer, so the copy operation skips them.
            /// </summary>
            /// <param name="_buffer">binary data buffer, usually size of CALRINO_FR_MAX_OUTPUT_SIZE</param>
            public ParameterOutputBuffer(byte[] _buffer)
            {
                // At least 4 bytes are needed to get the info about how much data is currently
                // written to the buffer.
                if (_buffer.Length > 4)
                {
                    // The first 4 bytes hold the payload length, and the payload starts at offset
                    // 4.
                    this.ParameterDataSize = BitConverter.ToUInt32(_buffer, 0);
                    this.ParameterData = new byte[this.ParameterDataSize];
                    // The copy is capped at the bytes left after the size prefix, so a size larger
                    // than the buffer leaves the tail of ParameterData zero-filled instead of
                    // throwing.
                    Array.Copy(_buffer,
                               Marshal.SizeOf(this.ParameterDataSize),
                               this.ParameterData,
                               0,
                               Math.Min(this.ParameterData.Length, _buffer.Length - Marshal.SizeOf(this.ParameterDataSize)));
                }
                else
                {
                    // A buffer of 4 bytes or fewer counts as empty, even when those 4 bytes hold a
                    // size of zero.
                    this.ParameterDataSize = 0;
                    this.ParameterData = new byte[0];
                }
            }
            /// <summary>
            /// Binary serialization 
            /// </summary>
            /// <returns>serialized binary data as byte buffer </returns>
            public byte[] ToByteArray()
            {
                // The output has the same size-prefixed shape that the byte[] constructor parses,
                // so the two round-trip when the size matches the data length.
                return BitConverter.GetBytes(ParameterDataSize)
                                   .Concat(ParameterData)
                                   .ToArray();
            }
        }

        //CSEDVD_Str_Detector_Status
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Calrino_DV_Detector_Status
        {
            [MarshalAs(UnmanagedType.Struct)]
            public Guid DetectorId;
            // Detector status structure - holds current status description
            public Calrino_Detector_Engine_Status DetectorStatus;

            /// <summary>
            /// Prints formatted status of the event
            /// </summary>
            /// <returns>String with event status description</returns>
            public override string ToString()
            {
                return string.Format("Detector ID: {0}, {1}", DetectorId, DetectorStatus);
            }
        }

        // CSEDVD_Str_Detection_Engine_Info 
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        public struct Calrino_DV_Detector_Engine_Info
        {
            /// <summary>
            /// LPStr marshals the path as an ANSI string, whatever CharSet the struct declares.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            // Detection engine DLL path
            public String DetEngineDllPath;
            [MarshalAs(UnmanagedType.Struct)]
            // ID of the detector engine
            public Guid DetectorId;

            /// <summary>
            /// Prints formatted detector engine info
            /// </summary>
            /// <returns>String with configuration parameters of the detector engine</returns>
            public override string ToString()
            {
                return string.Format("Detector engine Id {0}, DLL path: {1}", DetectorId, DetEngineDllPath);
            }
        }

        // CSEDVD_Str_Init_Config_Hdr
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Calrino_DV_Init_Config_Header
        {
            // Number of detector engine info structures appended after this data
            public uint DetectorInfoCount;
            // maximum verification time
            public uint VerificationTimeout;

            /// <summary>
            /// Prints formatted init config header info
            /// </summary>
            /// <returns>String with init config header info</returns>
            public override string ToString()
            {
                return string.Format("Detector info count: {0}, verification timeout: {1}", DetectorInfoCount, VerificationTimeout);
            }
        }

        // CSEDVD_Str_Init_Config
        public struct Calrino_DV_Init_Config
        {
            /// <summary>
            /// This struct has no StructLayout because the List cannot be marshalled directly, so
            /// the header and each entry have to be serialized separately.
            /// </summary>
            public Calrino_DV_Init_Config_Header InitConfigHeader;
            public List<Calrino_DV_Detector_Engine_Info> DetectorEngineInfoList; 

            /// <summary>
            /// Prints formatted init config info
            /// </summary>
            /// <returns>String with init config info</returns>
            public override string ToString()
            {
                string detectorEngines = string.Empty;
                if (DetectorEngineInfoList == null)
                {
                    detectorEngines = "Null detector engine info list";
                }
                else if (DetectorEngineInfoList.Count == 0)
                {
                    detectorEngines = "Empty detector engine info list";
                }
                else
                {
                    detectorEngines = string.Join("; ", DetectorEngineInfoList);
                }
                return string.Format("{0}, {1}", InitConfigHeader, detectorEngines);
            }
        }
        #endregion
    }
}
