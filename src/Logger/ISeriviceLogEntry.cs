namespace MiteRia.Logger
{
    using System;

    /// <summary>
    /// Flags to mask different components by their ID.
    /// </summary>
    [Flags]
    public enum ServiceLogComponentsMask
    {
        /// <summary>
        /// Audio Service (.NET) logger component.
        /// </summary>
        AudioService = 0x0001,
        /// <summary>
        /// Preprocessing Server (SAPH) logger component.
        /// </summary>
        Preprocessing = 0x0002,
        /// <summary>
        /// HPAL logger component.
        /// </summary>
        Hpal = 0x0004,
        /// <summary>
        /// HPAL Capture Thread logger component.
        /// </summary>
        HpalCaptureThread = 0x0008,
        /// <summary>
        /// Directory Explorer logger component.
        /// </summary>
        DirectoryExplorer = 0x0010,
        /// <summary>
        /// WOV Configuration logger component.
        /// </summary>
        WovConfiguration = 0x0020,
        SNReaders = 0x0040,
        NLD = 0x0080,
        EndpointManager = 0x0100,
        Aca = 0x0200,
        AcaDetectorDll = 0x0400,
        AcaNotification = 0x0800,
        Detector = 0x1000,
        AcaStreamConfiguration = 0x2000,
        Ioctl = 0x4000,
        ApiDiscovery = 0x8000,
        ModeManager = 0x10000,
        AcaProxy = 0x20000,
        Diarization = 0x40000,
        Asr = 0x80000,
        /// <summary>
        /// All component is a mask which represent the sum of all components.
        /// </summary>
        All = 0xfffff,
    }

    /// <summary>
    /// Interface for every log entry - that can be sent to AudioService.
    /// </summary>
    public interface ILogEntry
    {
        /// <summary>
        /// Gets log message
        /// </summary>
        string Message
        {
            // Every entry must supply a message; the interface exposes it read-only so an entry is
            // fixed once created.
            get;
        }

        /// <summary>
        /// Gets log level associated with message.
        /// </summary>
        int LogLevel
        {
            // Plain int rather than an enum, so providers compare levels numerically against their
            // configured settings.
            get;
        }

        /// <summary>
        /// Gets component mask - component associated with log entry.
        /// </summary>
        ServiceLogComponentsMask ComponentMask
        {
            // A Flags value: an entry normally carries one component bit, which providers can test
            // against a mask such as All (0xfffff, every component bit ORed).
            get;
        }

        /// <summary>
        /// Gets the date of the log entry.
        /// </summary>
        DateTime LogTime
        {
            // Providers receive entries in batches, so this time, not the moment of logging,
            // orders and dates each entry.
            get;
        }
    }
}
