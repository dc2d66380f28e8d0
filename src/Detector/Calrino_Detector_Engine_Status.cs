namespace MiteRia.Detector
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// What a detector engine reports about the audio it was fed: the result code and the
    /// engine's payload, of which the first PayloadSize bytes are valid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Calrino_Detector_Engine_Status
    {
        public DetEngineStatusCode StatusCode;

        [MarshalAs(UnmanagedType.U4)]
        public uint PayloadSize;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = DetectorConstants.MaxEnginePayloadSize)]
        public byte[] Payload;

        public override string ToString()
        {
            return string.Format("Status code: {0}, payload size: {1}", StatusCode, PayloadSize);
        }
    }
}
