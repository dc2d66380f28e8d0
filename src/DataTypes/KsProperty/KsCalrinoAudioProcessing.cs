namespace MiteRia.DataTypes.KsProperty
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The driver's audio-processing KS property set: property ids, module types and the property
    /// and data layouts sent with them.
    /// </summary>
    public static class KsCalrinoAudioProcessing
    {
        public static readonly Guid KSPROPSETID_IntelAudioProcessing = new Guid("BAB2F7BC-9553-4608-9462-B185C928FA52");

        public const UInt32 KSPROPERTY_TYPE_GET = 0x1;
        public const UInt32 KSPROPERTY_TYPE_SET = 0x2;

        /// <summary>
        /// Property ids of the audio-processing set.
        /// </summary>
        public enum KSPPROPERTYIAP : uint
        {
            /// <summary>
            /// GET: the modules supported on a pin in a mode (KsMultipleItem + IapModule records).
            /// </summary>
            KSPROPERTY_IAP_MODULES = 1,
            /// <summary>
            /// SET: registers the event handle (data) the module signals when it has a payload.
            /// </summary>
            KSPROPERTY_IAP_DETECT = 2,
            /// <summary>
            /// SET: unregisters the event handle (data).
            /// </summary>
            KSPROPERTY_IAP_STOPDETECT = 3,
            /// <summary>
            /// GET: the module's latest event payload (IapModuleEventPayloadHeader + payload).
            /// </summary>
            KSPROPERTY_IAP_GETPAYLOAD = 4,
            /// <summary>
            /// SET: one module parameter (IapModuleParameter).
            /// </summary>
            KSPROPERTY_IAP_PARAMETER = 5,
        }

        public enum IapModuleType : uint
        {
            IapModuleTypeACA = 1,
            MODULE_TYPE_NLD = 2,
        }

        /// <summary>
        /// Property addressing one module on a pin in a mode.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KspIapModule
        {
            public KspPinMode KspPinModeProperty;
            public Guid ModuleId;
            public UInt32 ModuleType;
        }

        /// <summary>
        /// Property addressing one parameter of a module.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct KspIapModuleParameter
        {
            public KspPinMode KspPinModeProperty;
            public Guid Module;
            public UInt32 ModuleType;
            public UInt32 ParameterId;
            public bool NonVolatile;
        }

        /// <summary>
        /// Starts every event payload; DataSize is the number of payload bytes after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IapModuleEventPayloadHeader
        {
            public Guid ModuleId;
            public UInt32 DataSize;
        }

        /// <summary>
        /// Parameter value as the driver takes it: a 4-byte length followed by the bytes.
        /// </summary>
        public class IapModuleParameter
        {
            public UInt32 DataSize;
            public byte[] Data;
            private ManagedMemoryRegion m_buffer;

            public IapModuleParameter(byte[] _data)
            {
                DataSize = (UInt32)_data.Length;
                Data = _data;
            }

            /// <summary>
            /// Built once; the same pinned buffer is returned on every call.
            /// </summary>
            public ManagedMemoryRegion GetUnmanagedBuffer()
            {
                if (m_buffer == null)
                {
                    var bytes = new byte[sizeof(UInt32) + Data.Length];
                    BitConverter.GetBytes(DataSize).CopyTo(bytes, 0);
                    Data.CopyTo(bytes, sizeof(UInt32));
                    m_buffer = new ManagedMemoryRegion(bytes);
                }
                return m_buffer;
            }
        }
    }
}
