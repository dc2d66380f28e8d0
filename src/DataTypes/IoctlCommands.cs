namespace MiteRia.DataTypes
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Codes of the struct requests an application sends to the audio DSP driver.
    /// </summary>
    public static class IOCTL_CMD_APP_TO_AUDIODSP
    {
        /// <summary>
        /// Asks whether a feature is supported; the driver answers with <see cref="Intc_IsSupported"/>.
        /// </summary>
        public const uint IOCTL_CMD_APP_TO_AUDIODSP_ISSUPPORTED = 0x00222004;
    }

    /// <summary>
    /// The driver's answer to an is-supported request: the feature asked about and whether it is
    /// supported (nonzero).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Intc_IsSupported
    {
        public uint Feature;
        public uint Supported;

        public Intc_IsSupported(byte[] _data)
        {
            Feature = BitConverter.ToUInt32(_data, 0);
            Supported = BitConverter.ToUInt32(_data, sizeof(uint));
        }

        public bool IsSupported => Supported != 0;
    }
}
