namespace MiteRia.DataTypes
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// set tiny parameter as defined in the specification
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 13)]
    public struct IoctlSetTinyParameter
    {
        /// <summary>
        /// Feature
        /// </summary>
        [FieldOffsetAttribute(0)]
        [MarshalAsAttribute(UnmanagedType.U4)]
        public IOCTL_FEATURE Feature;

        /// <summary>
        /// Parameter ID
        /// </summary>
        [FieldOffsetAttribute(4)]
        [MarshalAsAttribute(UnmanagedType.U4)]
        public uint ParameterId;

        /// <summary>
        /// Parameter data
        /// </summary>
        [FieldOffsetAttribute(8)]
        [MarshalAsAttribute(UnmanagedType.U4)]
        public uint ParameterData;

        /// <summary>
        /// Set as default
        /// </summary>
        [FieldOffsetAttribute(12)]
        [MarshalAsAttribute(UnmanagedType.U1)]
        public bool SetAsDefault;
    }

    /// <summary>
    /// Pack = 1 with six 2-byte fields gives a 12-byte struct with no padding, so field order here
    /// must match the native layout exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    /// KSAUDIO_MICROPHONE_COORDINATES
    public struct KSAUDIO_MICROPHONE_COORDINATES
    {
        /// <summary>
        /// U2 keeps the type field at 2 bytes; the remaining fields are signed 2-byte values
        /// following it with no gaps.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        /// USHORT->unsigned short
        public ushort usType;

        [MarshalAs(UnmanagedType.I2)]
        /// SHORT->short
        public short wXCoord;

        [MarshalAs(UnmanagedType.I2)]
        /// SHORT->short
        public short wYCoord;

        [MarshalAs(UnmanagedType.I2)]
        /// SHORT->short
        public short wZCoord;

        [MarshalAs(UnmanagedType.I2)]
        /// SHORT->short
        public short wVerticalAngle;


        /// <summary>
        /// As the last field this sits at offset 10; adding a field after it changes the 12-byte
        /// size that native code expects.
        /// </summary>
        [MarshalAs(UnmanagedType.I2)]
        /// SHORT->short
        public short wHorizontalAngle;
    }
}
