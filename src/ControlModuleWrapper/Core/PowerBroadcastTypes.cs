namespace MiteRia.ControlModuleWrapper.Core
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The QUOTA_LIMITS_HARDWS structure specifies hardware parameters 
    /// to enable or disable by calling the SetProcessWorkingSetSizeEx function. 
    /// SetProcessWorkingSetSizeEx sets the minimum and maximum working set sizes for the 
    /// specified process and controls the use of hard working set limits.
    /// </summary>
    [Flags]
    enum QUOTA_LIMITS_HARDWS : uint
    {
        /// <summary>
        /// The MIN and MAX flags are bit pairs: combine at most one of ENABLE or DISABLE for each
        /// limit.
        /// </summary>
        QUOTA_LIMITS_HARDWS_MIN_DISABLE = 0x00000002,
        QUOTA_LIMITS_HARDWS_MIN_ENABLE = 0x00000001,
        QUOTA_LIMITS_HARDWS_MAX_DISABLE = 0x00000008,
        QUOTA_LIMITS_HARDWS_MAX_ENABLE = 0x00000004
    };

    /// <summary>
    /// Specifies data used by interpreting the software as battery reporting.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct BATTERY_REPORTING_SCALE
    {
        /// <summary>
        /// Indicates what the battery change percent step is. 
        /// The battery status will be reported to the operating system when the change
        /// from the current battery status is outside the delta.
        /// </summary>
        public uint Granularity;

        /// <summary>
        /// Battery Capacity
        /// </summary>
        public uint Capacity;
    }

    /// <summary>
    /// The SYSTEM_POWER_STATE enumeration type lists power states for hardware 
    /// devices such as the system and device drivers that manage the hardware. 
    /// A driver's power management IRP handling capability must support the 
    /// following state transitions: working to off, sleeping to working, and off to working.
    /// </summary>
    enum SYSTEM_POWER_STATE : int
    {
        /// <summary>
        /// These values are passed through to native code, so the numbers must stay as they are.
        /// </summary>
        PowerSystemUnspecified = 0,
        PowerSystemWorking = 1,
        PowerSystemSleeping1 = 2,
        PowerSystemSleeping2 = 3,
        PowerSystemSleeping3 = 4,
        PowerSystemHibernate = 5,
        PowerSystemShutdown = 6,
        /// <summary>
        /// PowerSystemMaximum marks the end of the range, not a real state; MinDeviceWakeState uses
        /// it when wake is not present.
        /// </summary>
        PowerSystemMaximum = 7
    }

    /// <summary>
    /// The field order and sizes must match the native structure exactly, because the struct is
    /// filled field by field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct SYSTEM_POWER_CAPABILITIES
    {
        /// <summary>
        /// Each bool is marshalled as a single byte to match the native BOOLEAN, not as a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool PowerButtonPresent;

        // Power/Sleep/Lid buttons present (always TRUE now)
        [MarshalAs(UnmanagedType.U1)]
        public bool SleepButtonPresent;
        [MarshalAs(UnmanagedType.U1)]
        public bool LidPresent;

        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS1;            // System supports S1 (or equiv) state.

        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS2;            // System supports S2 (or equiv) state.

        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS3;            // System supports S3 (or equiv) state.

        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS4;            // System supports S4 (or equiv) state.

        [MarshalAs(UnmanagedType.U1)]
        public bool SystemS5;            // System supports S5 (or equiv) state.

        [MarshalAs(UnmanagedType.U1)]
        public bool HiberFilePresent;    // hiberfil.sys is present

        [MarshalAs(UnmanagedType.U1)]
        public bool FullWake;            // system is always full wake

        [MarshalAs(UnmanagedType.U1)]
        public bool VideoDimPresent;     // LCD dimming is supported

        [MarshalAs(UnmanagedType.U1)]
        public bool ApmPresent;          // APM supported (XP only)

        [MarshalAs(UnmanagedType.U1)]
        public bool UpsPresent;          // UPS supported (XP only)

        [MarshalAs(UnmanagedType.U1)]
        public bool ThermalControl;      // ThermalControl interface supported.
                                         // SysEnv supports Active cooling or Passive
                                         // with _PSV and _CRT Thermal Zone methods.

        [MarshalAs(UnmanagedType.U1)]
        public bool ProcessorThrottle;   // Processor throttling supported.

        /// <summary>
        /// The two throttle fields are plain bytes holding percentages, so they range from 0 to
        /// 100.
        /// </summary>
        public byte ProcessorMinThrottle;   // Minimum processor state percentage.

        public byte ProcessorMaxThrottle;   // Maximum processor state percentage

        [MarshalAs(UnmanagedType.U1)]
        public bool FastSystemS4;        // Hibernation using shadow memory
                                         // supported.

        [MarshalAs(UnmanagedType.U1)]
        public bool Hiberboot;           // hibernate boot supported

        [MarshalAs(UnmanagedType.U1)]
        public bool WakeAlarmPresent;

        // System battery drain policies
        [MarshalAs(UnmanagedType.U1)]
        public bool AoAc;                // AOAC (Always ON, Always Connect) S0 sleeping state is supported

        [MarshalAs(UnmanagedType.U1)]
        public bool DiskSpinDown;        // Disk spin down supported, outside of HW signaled 
                                         // user or active idle states. 

        public byte HiberFileType;   // Describes S4 hiberfile usage.

        /// <summary>
        /// The six spare bytes after this field keep the later fields at their native offsets, so
        /// they must not be removed.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool AoAcConnectivitySupported; // ModernStandby in connected state (software disconnect) supported

        // This is a hole in the structure. 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        readonly byte[] spare3;

        // Valid battery fields on this platform
        [MarshalAs(UnmanagedType.U1)]
        public bool SystemBatteriesPresent;

        // the system is powered by Short-term batteries (such as UPS)
        [MarshalAs(UnmanagedType.U1)]
        public bool BatteriesAreShortTerm;

        /// <summary>
        /// Exactly three scale entries are read inline, because the size is fixed by SizeConst.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public BATTERY_REPORTING_SCALE[] BatteryScale; // Battery scale is based on Max_State

        // Resume capabilities
        public SYSTEM_POWER_STATE AcOnLineWake;           // Wake when transitioning to AC            
        /// <summary>
        /// The wake fields are four-byte enum values that follow the battery scale array.
        /// </summary>
        public SYSTEM_POWER_STATE SoftLidWake;            // Wake on opening Lid (from non-mechanical trigger)
        public SYSTEM_POWER_STATE RtcWake;                // Wake from internal RTC Alarm

        // minimum state that can be supported to arm system for remote wake.
        // If WakeNotPresent=TRUE, this value is PowerSystemMaximum.
        public SYSTEM_POWER_STATE MinDeviceWakeState;

        // default low latency wake SystemState
        public SYSTEM_POWER_STATE DefaultLowLatencyWake;
    }

}
