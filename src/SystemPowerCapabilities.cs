/*
 * Managed mirror of the Windows SYSTEM_POWER_CAPABILITIES structure for platform calls, together
 * with its power-state enum. Each bool is marshaled as one byte (UnmanagedType.U1) instead of the
 * default four-byte BOOL. This keeps field offsets and total size equal to the native layout, so
 * fields must not be reordered, added or resized.
 */
using System.Runtime.InteropServices;

namespace MiteRia
{
    internal struct SYSTEM_POWER_CAPABILITIES
    {
        [MarshalAs(UnmanagedType.U1)]
        public bool PowerButtonPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool SleepButtonPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool LidPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS1;
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS2;
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS3;
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS4;
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS5;
        [MarshalAs(UnmanagedType.U1)]
        public bool HiberFilePresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool FullWake;
        [MarshalAs(UnmanagedType.U1)]
        public bool VideoDimPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool ApmPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool UpsPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool ThermalControl;
        [MarshalAs(UnmanagedType.U1)]
        public bool ProcessorThrottle;
        /// <summary>
        /// The throttle fields are plain bytes, marshaled one byte each as they are.
        /// </summary>
        public byte ProcessorMinThrottle;
        public byte ProcessorMaxThrottle;
        [MarshalAs(UnmanagedType.U1)]
        public bool FastSystemS4;
        [MarshalAs(UnmanagedType.U1)]
        public bool Hiberboot;
        [MarshalAs(UnmanagedType.U1)]
        public bool WakeAlarmPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool AoAc;
        [MarshalAs(UnmanagedType.U1)]
        public bool DiskSpinDown;
        public byte HiberFileType;
        [MarshalAs(UnmanagedType.U1)]
        public bool AoAcConnectivitySupported;
        /// <summary>
        /// This 6-byte block is marshaled inline (ByValArray) so that the later fields keep their
        /// native offsets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        private readonly byte[] spare3;
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemBatteriesPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool BatteriesAreShortTerm;
        /// <summary>
        /// Marshaled inline as exactly three BATTERY_REPORTING_SCALE entries, as in the native
        /// structure.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public BATTERY_REPORTING_SCALE[] BatteryScale;
        /// <summary>
        /// The wake fields use SYSTEM_POWER_STATE, which as a default int-backed enum marshals as
        /// four bytes.
        /// </summary>
        public SYSTEM_POWER_STATE AcOnLineWake;
        public SYSTEM_POWER_STATE SoftLidWake;
        public SYSTEM_POWER_STATE RtcWake;
        public SYSTEM_POWER_STATE MinDeviceWakeState;
        public SYSTEM_POWER_STATE DefaultLowLatencyWake;
    }

    /// <summary>
    /// Values run 0-7 from unspecified through working, the sleep states, hibernate and shutdown.
    /// PowerSystemMaximum is an end marker, not a real state.
    /// </summary>
    internal enum SYSTEM_POWER_STATE
    {
        PowerSystemUnspecified = 0,
        PowerSystemWorking = 1,
        PowerSystemSleeping1 = 2,
        PowerSystemSleeping2 = 3,
        PowerSystemSleeping3 = 4,
        PowerSystemHibernate = 5,
        PowerSystemShutdown = 6,
        PowerSystemMaximum = 7
    }
}
