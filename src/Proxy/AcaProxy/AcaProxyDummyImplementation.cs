/*
 * Answers every IAcaProxy call with fixed data and a result of zero, and logs each call's
 * arguments through AudioServiceLogger. ACADetectorGetCaps returns three sound descriptors and
 * ACAContextQuery returns one detection. Each of these two sets Header.Size to the byte count that
 * RpcAcaProxy compares against the caller's buffer. ACARegisterNotificationHandle duplicates the
 * caller's event handle and signals it once, five seconds later, from a background task. Nothing
 * is stored between calls, so register, start, stop and unregister have no effect on one another.
 */
using System;
using System.Diagnostics.Tracing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FenmeDor.DataTypes;
using FenmeDor.Extensions;
using MiteRia.ControlModuleWrapper.Core;
using MiteRia.Logger;

namespace MiteRia.Proxy.AcaProxy
{
    public class AcaProxyDummyImplementation : IAcaProxy
    {
        /// <summary>
        /// These version numbers are what GetAcaApiVersion reports, as 1.1.
        /// </summary>
        public const uint ACA_SDK_API_VERSION_MINOR = 1;
        public const uint ACA_SDK_API_VERSION_MAJOR = 1;

        public AcaProxyDummyImplementation()
        {
        }

        /// <summary>
        /// The ref argument is replaced with a new list, so whatever the caller passed in is
        /// discarded. The method always returns 0.
        /// </summary>
        public uint ACADetectorGetCaps(ref AcaSoundList _acaIpSoundList)
        {
            // SoundsCount is set by hand to 3 and has to match the length of SoundsList, because
            // the size computed below is based on SoundsCount.
            _acaIpSoundList = new AcaSoundList
            {
                SoundsCount = 3,
                SoundsList = new AcaSoundDesc[]
                {
                    new AcaSoundDesc
                    {
                        ModuleId = Guid.Parse("00000000-0000-0000-0000-000000001111"),
                        SoundId = Guid.Parse("00000000-0000-0000-0000-000000002222"),
                        SoundType = AcaSoundType.AcaSound,
                        SoundMnemonic = "Glass break"
                    },
                    new AcaSoundDesc
                    {
                        ModuleId = Guid.Parse("00000000-0000-0000-0000-000000003333"),
                        SoundId = Guid.Parse("00000000-0000-0000-0000-000000004444"),
                        SoundType = AcaSoundType.AcaEvent,
                        SoundMnemonic = "Gun shoot"
                    },
                    new AcaSoundDesc
                    {
                        ModuleId = Guid.Parse("00000000-0000-0000-0000-000000005555"),
                        SoundId = Guid.Parse("00000000-0000-0000-0000-000000006666"),
                        SoundType = AcaSoundType.AcaContext,
                        SoundMnemonic = "Baby cry"
                    }
                }
            };

            // Required bytes are one AcaSoundDesc per entry plus one uint-sized field. With three
            // entries that is 3 × SizeOf<AcaSoundDesc>() + 4. RpcAcaProxy compares this value with
            // the size the native caller declares for its buffer.
            long buffferSize = Marshal.SizeOf<AcaSoundDesc>() * _acaIpSoundList.SoundsCount + Marshal.SizeOf<uint>();
            _acaIpSoundList.Header = new AcaHeader
            {
                Size = (uint)buffferSize
            };

            AudioServiceLogger.Instance.LogInfoMessage(
                "ACADetectorGetCaps: "
                + string.Format("\n\tACA_SOUND_LIST: {0}", _acaIpSoundList),
                ServiceLogComponentsMask.AudioService);

            return 0;
        }

        /// <summary>
        /// Returns 0 whether or not the handle could be duplicated, so a failed duplication is
        /// visible only in the log, as a missing "Duplicated handle" line.
        /// </summary>
        public uint ACARegisterNotificationHandle(uint _callerPid, Guid _appId, IntPtr _eventHandle)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACARegisterNotificationHandle: "
                + string.Format("\n\tApp pid: {0}", _callerPid)
                + string.Format("\n\tApp Guid: {0}", _appId)
                + string.Format("\n\tHandle: {0}", _eventHandle),
                ServiceLogComponentsMask.AudioService);

            // The handle value belongs to the caller's process, identified by _callerPid, so it
            // has to be duplicated into this process before it can be used. IntPtr.Zero is treated
            // as failure, and no event is scheduled in that case.
            IntPtr newEventHandle = Win32NativeMethods.DuplicateHandle(_callerPid, _eventHandle);
            if (newEventHandle != IntPtr.Zero)
            {
                AudioServiceLogger.Instance.LogInfoMessage("Duplicated handle", ServiceLogComponentsMask.AudioService);
                // The task runs detached and is not awaited, so this method returns before the
                // event is signalled.
                new Task(() =>
                {
                    // The SafeWaitHandle is created with ownsHandle true, so releasing it closes
                    // the duplicated handle.
                    var triggerEvent = new EventWaitHandle(false, EventResetMode.AutoReset)
                    {
                        SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(newEventHandle, true)
                    };
                    // Roughly five seconds after registration, the caller's event is set once as
                    // an AutoReset signal. A second registration schedules another independent
                    // signal.
                    Thread.Sleep(5000);
                    triggerEvent.Set();
                }).Start();
            }

            return 0;
        }

        /// <summary>
        /// Only logs the call. No registration is kept, so there is nothing to remove.
        /// </summary>
        public uint ACAUnregisterNotificationHandle(Guid _appId)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACAUnregisterNotificationHandle: "
                + string.Format("\n\tApp Guid: {0}", _appId),
                ServiceLogComponentsMask.AudioService);

            return 0;
        }

        /// <summary>
        /// _requestId is logged but left unchanged, so the caller gets back the same value it
        /// passed in.
        /// </summary>
        public uint ACAStartSoundDetect(Guid _appId, Guid _moduleId, Guid _soundId, AcaPolicy _policy, ref uint _requestId)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACAStartSoundDetect: "
                + string.Format("\n\tApp Guid: {0}", _appId)
                + string.Format("\n\tModule Guid: {0}", _moduleId)
                + string.Format("\n\tSound Guid: {0}", _soundId)
                + string.Format("\n\tAca policy: {0}", _policy)
                + string.Format("\n\tRequest id: {0}", _requestId),
                ServiceLogComponentsMask.AudioService);

            return 0;
        }

        public void ACAStopSoundDetect(Guid _appId, uint _requestId)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACAStopSoundDetect: "
                + string.Format("\n\tApp Guid: {0}", _appId)
                + string.Format("\n\tRequest id: {0}", _requestId),
                ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Passing a byte[] to string.Format prints its type name, so the log shows no parameter
        /// bytes.
        /// </summary>
        public uint ACASetIpParam(Guid _appId, Guid _moduleId, uint _paramId, byte[] _paramValue, uint _paramSize)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACASetIpParam: "
                + string.Format("\n\tApp Guid: {0}", _appId)
                + string.Format("\n\tModule Guid: {0}", _moduleId)
                + string.Format("\n\tParam id: {0}", _paramId)
                + string.Format("\n\tParam value: {0}", _paramValue)
                + string.Format("\n\tParam size: {0}", _paramSize),
                ServiceLogComponentsMask.AudioService);

            return 0;
        }

        /// <summary>
        /// Neither ref argument is assigned, so RpcAcaProxy receives a null value and leaves the
        /// native output pointer as it was.
        /// </summary>
        public uint ACAGetIpParam(Guid _appId, Guid _moduleId, uint _paramId, ref byte[] _paramValue, ref uint _paramSize)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACAGetIpParam: "
                + string.Format("\n\tApp Guid: {0}", _appId)
                + string.Format("\n\tModule Guid: {0}", _moduleId)
                + string.Format("\n\tParam id: {0}", _paramId)
                + string.Format("\n\tParam value: {0}", _paramValue)
                + string.Format("\n\tParam size: {0}", _paramSize),
                ServiceLogComponentsMask.AudioService);

            return 0;
        }

        /// <summary>
        /// Returns the same detection on every call, whatever _appId is.
        /// </summary>
        public uint ACAContextQuery(Guid _appId, out AcaDetection _acaDetection)
        {
            _acaDetection = new AcaDetection
            {
                AcousticSound = Guid.Parse("18880000-0000-0000-0000-000000000233"),
                UserData = new byte[] { 42, 55, 89}
            };
            // The size is a 16-byte Guid plus the UserData length, here 16 + 3 = 19.
            var buffferSize = Marshal.SizeOf<Guid>() + _acaDetection.UserData.Length;
            _acaDetection.Header = new AcaHeader
            {
                Size = (uint)buffferSize
            };

            AudioServiceLogger.Instance.LogInfoMessage(
                "AcaContextQuery: "
                + string.Format("\n\tGuid: {0}", _appId)
                + string.Format("\n\tACA_DETECTION: {0}", _acaDetection),
                ServiceLogComponentsMask.AudioService);

            return 0;
        }

        /// <summary>
        /// Both out values come from the constants at the top of the class.
        /// </summary>
        public void GetAcaApiVersion(out uint _major, out uint _minor)
        {
            _major = ACA_SDK_API_VERSION_MAJOR;
            _minor = ACA_SDK_API_VERSION_MINOR;

            AudioServiceLogger.Instance.LogInfoMessage(
                "GetAcaApiVersion: "
                + string.Format("\n\tAPI version: {0}.{1}", _major, _minor),
                ServiceLogComponentsMask.AudioService);
        }

        /// <summary>
        /// Only the AcousticSound GUID is logged. No context is held here, so there is nothing to
        /// clear.
        /// </summary>
        public void ACAContextClear(Guid _appId, AcaDetection _acaDetection)
        {
            AudioServiceLogger.Instance.LogInfoMessage(
                "ACAContextClear:\n"
                + string.Format("\tAppId: {0}\n", _appId)
                + string.Format("\tACA_DETECTION: {0}", _acaDetection.AcousticSound),
                ServiceLogComponentsMask.AudioService);
        }
    }
}
