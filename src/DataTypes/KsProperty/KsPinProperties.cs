namespace MiteRia.DataTypes
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// KSPROPERTY: property set, property id and get/set flags.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KsIdentifier
    {
        public Guid Set;
        public UInt32 Id;
        public UInt32 Flags;
    }

    /// <summary>
    /// A property addressed to one pin of the filter.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KspPin
    {
        public KsIdentifier Property;
        public UInt32 PinId;
        public UInt32 Reserved;
    }

    /// <summary>
    /// A pin property for one signal processing mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KspPinMode
    {
        public KspPin KspPin;
        public Guid Mode;
    }

    /// <summary>
    /// Header of a list reply: Size is the whole reply in bytes, Count the records after it. A
    /// class, so Marshal.PtrToStructure can fill an instance.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class KsMultipleItem
    {
        public UInt32 Size;
        public UInt32 Count;
    }

    /// <summary>
    /// One record of the supported-modules list.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct IapModule
    {
        public Guid Id;

        public override string ToString() => $"module {Id}";
    }
}
