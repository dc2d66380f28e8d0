namespace MiteRia.ControlModuleWrapper.Farfield
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Header of the pre-processing configuration the detection verification library gets before
    /// the optional pre-processing blob.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DvPpConfig
    {
        public uint SamplesPerSecond;
        public short NumberOfChannels;
        public short NumberOfRefChannels;
        public byte ContainerSize;
        public byte Flags;
        [MarshalAs(UnmanagedType.I1)]
        public bool HavePp;

        public byte[] ToByteArray()
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(SamplesPerSecond));
            bytes.AddRange(BitConverter.GetBytes(NumberOfChannels));
            bytes.AddRange(BitConverter.GetBytes(NumberOfRefChannels));
            bytes.Add(ContainerSize);
            bytes.Add(Flags);
            bytes.Add(HavePp ? (byte)1 : (byte)0);
            return bytes.ToArray();
        }
    }

    /// <summary>
    /// Verdict of the detection verification library on one piece of audio.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DvVerifyStatus
    {
        public DvStatusCode Status;
        public short Score;
        public ushort KeyPhraseId;
    }
}
