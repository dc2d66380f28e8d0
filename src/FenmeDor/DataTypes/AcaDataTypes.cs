using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace FenmeDor.DataTypes
{
    /// <summary>
    /// Leads every variable-size ACA buffer: Size is the whole buffer in bytes, header included.
    /// A caller hands in a buffer whose header holds its capacity; a callee that needs more
    /// writes the size it needs back into it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AcaHeader
    {
        public UInt32 Size;
    }

    /// <summary>
    /// The field order Frequency then Duration must match the native policy struct it is passed as.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AcaPolicy
    {
        public uint Frequency;
        public uint Duration;

        public override string ToString() => $"frequency {Frequency}, duration {Duration}";
    }

    /// <summary>
    /// These numeric values must match what the native pipeline reports.
    /// </summary>
    public enum AcaSoundType
    {
        AcaEvent = 0,
        AcaContext = 1,
        AcaSound = 2
    }

    /// <summary>
    /// One sound a module of the pipeline detects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct AcaSoundDesc
    {
        public const int MnemonicLength = 32;

        public Guid ModuleId;
        public Guid SoundId;
        public AcaSoundType SoundType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MnemonicLength)]
        public string SoundMnemonic;

        public AcaSoundDesc(Guid _moduleId, Guid _soundId)
        {
            ModuleId = _moduleId;
            SoundId = _soundId;
            SoundType = AcaSoundType.AcaEvent;
            SoundMnemonic = null;
        }

        public override string ToString() => $"{SoundMnemonic} ({SoundType}) sound {SoundId} of module {ModuleId}";
    }

    /// <summary>
    /// Native layout: header, UInt32 count, then count AcaSoundDesc records.
    /// </summary>
    public struct AcaSoundList
    {
        public static readonly int FixedSize = Marshal.SizeOf(typeof(AcaHeader)) + sizeof(UInt32);

        public AcaHeader Header;
        public UInt32 SoundsCount;
        public AcaSoundDesc[] SoundsList;

        public AcaSoundList(params AcaSoundDesc[] _sounds)
        {
            SoundsList = _sounds;
            SoundsCount = (uint)_sounds.Length;
            Header = new AcaHeader { Size = (uint)(FixedSize + _sounds.Length * Marshal.SizeOf(typeof(AcaSoundDesc))) };
        }

        public static AcaSoundList operator +(AcaSoundList _list, AcaSoundDesc _sound)
        {
            return new AcaSoundList((_list.SoundsList ?? new AcaSoundDesc[0]).Concat(new[] { _sound }).ToArray());
        }

        public static AcaSoundList operator +(AcaSoundList _list, AcaSoundList _other)
        {
            return new AcaSoundList((_list.SoundsList ?? new AcaSoundDesc[0]).Concat(_other.SoundsList ?? new AcaSoundDesc[0]).ToArray());
        }

        public override string ToString() => string.Join("; ", SoundsList ?? new AcaSoundDesc[0]);
    }

    /// <summary>
    /// A detected sound. Native layout: header, the sound GUID, then the user data to the end.
    /// </summary>
    public struct AcaDetection
    {
        public static readonly int FixedSize = Marshal.SizeOf(typeof(AcaHeader)) + Marshal.SizeOf(typeof(Guid));

        public AcaHeader Header;
        public Guid AcousticSound;
        public byte[] UserData;

        public override string ToString() => $"sound {AcousticSound}, user data {BitConverter.ToString(UserData ?? new byte[0])}";
    }

    /// <summary>
    /// One configuration blob of the arming data.
    /// </summary>
    public struct AcaConfBlob
    {
        public Guid BlobType;
        public byte[] ConfBlob;
    }

    /// <summary>
    /// Arming data for the firmware. Native layout: header, UInt32 count, then per blob its type
    /// GUID, its UInt32 size and its bytes.
    /// </summary>
    public struct AcaConfBlobList
    {
        public UInt32 BlobsCount;
        public AcaConfBlob[] ConfBlobs;
    }
}
