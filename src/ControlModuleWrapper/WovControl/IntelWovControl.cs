/*
 * Exposes wake-on-voice control through two routes. Feature flags, API mode and size limits are
 * read and written as IOCTL tiny or struct parameters through the injected IIntelIOCTLControl.
 * Kernel-streaming setup, stream control, device tracking and event handles go through a native
 * instance handle that the constructor creates once. Every native call passes that same
 * m_wovHandle, so all methods share one native state. Native calls are wrapped either in
 * ControlModuleException.CatchDllException or, where out or ref parameters are involved, in an
 * explicit try/catch that runs DefaultExceptionHandler.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using MiteRia.Proxy;
using MiteRia.DataTypes;
using MiteRia.Misc;
using MiteRia.ControlModuleWrapper.Ioctl;

namespace MiteRia.ControlModuleWrapper.WovControl
{
    public class IntelWovControl : IIntelWovControl
    {
        public const uint MaxKeyPhrasesCount = 5;
        public const uint MaxPACount = 2;
        /// <summary>
        /// Length of the coordinate buffer that GetMicArray allocates before calling the native
        /// side.
        /// </summary>
        public const int MaxMicrophoneCount = 8;

        /// <summary>
        /// Native WoV instance created by the constructor; every WovControlMethods call below
        /// receives this one handle, and no method replaces it.
        /// </summary>
        private IntelWovSafeHandle m_wovHandle;
        /// <summary>
        /// Route for the IOCTL get/set of WoV parameters; GetIoctlControl also hands it out to
        /// callers.
        /// </summary>
        private IIntelIOCTLControl m_ioctlControl;

        public IntelWovControl(IIntelIOCTLControl _ioctlControl)
        {
            m_ioctlControl = _ioctlControl;

            // The native instance is created eagerly, once per wrapper, before any other method
            // can run.
            m_wovHandle = ControlModuleException.CatchDllException(() =>
            {
                return WovControlMethods.CreateInstance();
            });
        }

        public IIntelIOCTLControl GetIoctlControl()
        {
            return m_ioctlControl;
        }

        public bool IsWovEnabled()
        {
            // Starts at 0, so the result is false if the getter leaves the value unchanged.
            uint value = 0;
            m_ioctlControl.GetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_MASTER_ENABLED, ref value);

            // Any nonzero value counts as enabled: 1 or 2 both give true, and only 0 gives false.
            return Convert.ToBoolean(value);
        }

        public bool IsWovSupported()
        {
            // The buffer is exactly the marshalled size of Intc_IsSupported, so the filled bytes
            // can be parsed back into that struct below.
            var isSupportedStructureData = new Byte[Marshal.SizeOf(typeof(Intc_IsSupported))];
            m_ioctlControl.GetStructParameter(IOCTL_CMD_APP_TO_AUDIODSP.IOCTL_CMD_APP_TO_AUDIODSP_ISSUPPORTED, IOCTL_FEATURE.FEATURE_WOV, ref isSupportedStructureData);

            return new Intc_IsSupported(isSupportedStructureData).IsSupported;
        }

        public void SetWovMasterEnable(bool _wovMasterEnable, bool _isPersistent)
        {
            // The caller decides whether the enable flag persists; ConversionHelper turns the bool
            // into the uint the IOCTL setter takes.
            m_ioctlControl.SetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_MASTER_ENABLED, ConversionHelper.ToUint(_wovMasterEnable), _isPersistent);
        }

        public uint GetMaxWupConfigSize(ConfigurationStage _stage)
        {
            // Nullable, so a stage with no matching IOCTL parameter can be detected below.
            IOCTL_WOV_PARAMETER? param = null;

            // Only the LowPower stage maps to a parameter; any other stage falls through with
            // param still null.
            if (_stage == ConfigurationStage.LowPower)
            {
                param = IOCTL_WOV_PARAMETER.PARAM_MAX_WUP_DATA_SIZE;
            }

            if (param == null)
            {
                Logger.AudioServiceLogger.Instance.LogWarningMessage(string.Format("Call not supported for {0} stage.", _stage), Logger.ServiceLogComponentsMask.AudioService);
                // Unsupported stages yield 0 instead of throwing, so callers must treat 0 as "no
                // size available".
                return 0;
            }

            uint maxWupConfigSize = 0;

            m_ioctlControl.GetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, (uint) param.Value, ref maxWupConfigSize);

            return maxWupConfigSize;
        }

        public Calrino_WOV_API_Mode GetWovAPIMode()
        {
            uint value = 0;
            m_ioctlControl.GetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_API_MODE, ref value);

            // The raw uint is cast without a range check, so a value outside the enum's named
            // members still becomes that numeric enum value.
            return (Calrino_WOV_API_Mode)value;
        }

        public void SetWovAPIMode(Calrino_WOV_API_Mode _apiMode)
        {
            // Unlike SetWovMasterEnable, the API mode is always written as persistent.
            m_ioctlControl.SetTinyParameter(IOCTL_FEATURE.FEATURE_WOV, (uint)IOCTL_WOV_PARAMETER.PARAM_WOV_API_MODE, (uint)_apiMode, true);
        }

        public bool InitializeKsControl()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovControlMethods.InitializeKsControl(m_wovHandle);
            });
        }

        public void UnloadKsControl()
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.UnloadKsControl(m_wovHandle);
            });
        }

        public WaitHandle WovConfigWaitHandle()
        {
            // The native call returns a raw event handle, which GetSafeEventHandle wraps without
            // taking ownership.
            IntPtr eventHandle = ControlModuleException.CatchDllException(() =>
            {
                return WovControlMethods.WovConfigWaitHandle(m_wovHandle);
            });

            return GetSafeEventHandle(eventHandle);
        }

        public bool GetKsStatus(out bool _areWovNotificationsEnabled, out bool _isPreprocessingEnabled, out uint _micChannelsCount, out uint _referenceChannelsCount, out uint _ksMicCoordArrayLen, out ushort _bitDepth, out ushort _containerSize, out EndpointDeviceData _defaultDevice, string _queriedDevice)
        {
            // A lambda cannot use out or ref parameters, so this method and the other out/ref
            // wrappers use an explicit try/catch instead of CatchDllException.
            try
            {
                return WovControlMethods.GetKsStatus(m_wovHandle, out _areWovNotificationsEnabled, out _isPreprocessingEnabled, out _micChannelsCount, out _referenceChannelsCount, out _ksMicCoordArrayLen, out _bitDepth, out _containerSize, out _defaultDevice, _queriedDevice);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                // A bare throw rethrows the original exception with its stack trace after the
                // handler has run, so callers still see the failure.
                throw;
            }
        }

        public bool GetMicArray(ref INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY _micArrayGeometry)
        {
            // Stays false unless the native call reports success. Unlike the out/ref wrappers that
            // rethrow, this method reports exceptions as false.
            var success = false;

            try
            {
                KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER micArrayGeometry = new KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER();
                // The native side fills a fixed coordinate array of MaxMicrophoneCount entries.
                micArrayGeometry.KsMicCoord = new KSAUDIO_MICROPHONE_COORDINATES[MaxMicrophoneCount];

                success = WovControlMethods.GetMicArray(m_wovHandle, ref micArrayGeometry);

                // On failure, the caller's structure is left untouched.
                if (success)
                {
                    // The output array is sized to the reported microphone count, not to
                    // MaxMicrophoneCount. For example, a report of 4 copies entries 0 to 3 and
                    // leaves the other 4 buffer slots behind.
                    _micArrayGeometry.KsMicCoord = new INTEL_AUDIO_KSAUDIO_MICROPHONE_COORDINATES[micArrayGeometry.usNumberOfMicrophones];
                    for (UInt16 i = 0; i < micArrayGeometry.usNumberOfMicrophones; i++)
                    {
                        _micArrayGeometry.KsMicCoord[i].usType = micArrayGeometry.KsMicCoord[i].usType;
                        _micArrayGeometry.KsMicCoord[i].wHorizontalAngle = micArrayGeometry.KsMicCoord[i].wHorizontalAngle;
                        _micArrayGeometry.KsMicCoord[i].wVerticalAngle = micArrayGeometry.KsMicCoord[i].wVerticalAngle;
                        _micArrayGeometry.KsMicCoord[i].wXCoord = micArrayGeometry.KsMicCoord[i].wXCoord;
                        _micArrayGeometry.KsMicCoord[i].wYCoord = micArrayGeometry.KsMicCoord[i].wYCoord;
                        _micArrayGeometry.KsMicCoord[i].wZCoord = micArrayGeometry.KsMicCoord[i].wZCoord;
                    }
                    // The scalar geometry fields are copied only after the per-microphone
                    // coordinates.
                    _micArrayGeometry.usFrequencyBandHi = micArrayGeometry.usFrequencyBandHi;
                    _micArrayGeometry.usFrequencyBandLo = micArrayGeometry.usFrequencyBandLo;
                    _micArrayGeometry.usMicArrayType = micArrayGeometry.usMicArrayType;
                    _micArrayGeometry.usNumberOfMicrophones = micArrayGeometry.usNumberOfMicrophones;
                    _micArrayGeometry.usVersion = micArrayGeometry.usVersion;
                    _micArrayGeometry.wHorizontalAngleBegin = micArrayGeometry.wHorizontalAngleBegin;
                    _micArrayGeometry.wHorizontalAngleEnd = micArrayGeometry.wHorizontalAngleEnd;
                    _micArrayGeometry.wVerticalAngleBegin = micArrayGeometry.wVerticalAngleBegin;
                    _micArrayGeometry.wVerticalAngleEnd = micArrayGeometry.wVerticalAngleEnd;
                }
            }
            catch (Exception e)
            {
                // The exception goes through the handler but becomes a false result rather than
                // being rethrown.
                success = false;
                ControlModuleException.DefaultExceptionHandler(e);
            }
            return success;
        }

        public void LoadKsPipeline(uint _micChannelsCount, uint _referenceChannelsCount, ushort _bitDepth, ushort _containerSize, eIntcSpeechMode _mode, bool _preprocessed, uint _ksMicCoordArrayLen, out bool _usesPpDll)
        {
            try
            {
                // The native side sets _usesPpDll as part of loading the pipeline.
                WovControlMethods.LoadKsPipeline(m_wovHandle, _micChannelsCount, _referenceChannelsCount, _bitDepth, _containerSize, _mode, _preprocessed, _ksMicCoordArrayLen, out _usesPpDll);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public void CreateKsStream(uint _pid)
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.CreateKsStream(m_wovHandle, _pid);
            });
        }

        public void StartStream()
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.StartStream(m_wovHandle);
            });
        }

        public void RunStream()
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.RunStream(m_wovHandle);
            });
        }

        public void StopKsStream()
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.StopKsStream(m_wovHandle);
            });
        }

        public void GetSpeechDeviceId(ref string _speechPinId)
        {
            try
            {
                // The native side writes the id into the caller's string reference; on an
                // exception, the handler runs and the exception is rethrown.
                WovControlMethods.GetSpeechDeviceId(m_wovHandle, ref _speechPinId);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public void UnloadPpClient()
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.UnloadPpClient(m_wovHandle);
            });
        }

        public void UnregisterKsEventHandle()
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.UnregisterKsEventHandle(m_wovHandle);
            });
        }

        public bool ActivateDevice(string _deviceId)
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovControlMethods.ActivateDevice(m_wovHandle, _deviceId);
            });
        }

        public bool RemoveDevice(string _deviceId, out int _devicesLeft)
        {
            try
            {
                // Returns the native result together with the number of devices the native side
                // reports as remaining.
                return WovControlMethods.RemoveDevice(m_wovHandle, _deviceId, out _devicesLeft);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public void AddDevice(string _deviceId)
        {
            ControlModuleException.CatchDllException(() =>
            {
                WovControlMethods.AddDevice(m_wovHandle, _deviceId);
            });
        }

        public bool IsCaptureDevice(string _deviceId)
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovControlMethods.IsCaptureDevice(m_wovHandle, _deviceId);
            });
        }

        public bool IsLpCapableDevice(string _deviceId)
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return WovControlMethods.IsLpCapableDevice(m_wovHandle, _deviceId);
            });
        }

        public void GetFirstLpCapableArrayEndpointId(bool _ppCapable, ref string _endpointId)
        {
            try
            {
                // _ppCapable is forwarded unchanged, and the native side writes the found endpoint
                // id into _endpointId.
                WovControlMethods.GetFirstLpCapableArrayEndpointId(m_wovHandle, _ppCapable, ref _endpointId);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public void GetActiveEndpointId(ref string _endpointId)
        {
            try
            {
                WovControlMethods.GetActiveEndpointId(m_wovHandle, ref _endpointId);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                throw;
            }
        }

        public void SetHpalConfiguration(HpalConfiguration _configuration)
        {
            // Wraps the configuration struct in a PtrToStructSafeHandle so that a raw pointer to
            // it can be handed to the native call.
            PtrToStructSafeHandle<HpalConfiguration> ptrToConfig = new PtrToStructSafeHandle<HpalConfiguration>(_configuration);

            ControlModuleException.CatchDllException(() =>
            {
                // DangerousGetHandle passes the raw pointer without SafeHandle reference counting,
                // so ptrToConfig must stay alive until this call returns.
                WovControlMethods.SetHpalConfiguration(m_wovHandle, ptrToConfig.DangerousGetHandle());
            });
        }

        public EventWaitHandle DuplicateHandle(uint _callerPid, IntPtr _wupEvent)
        {
            IntPtr eventHandle = ControlModuleException.CatchDllException(() =>
            {
                // The native side receives the caller's process id and its event handle and
                // returns a new handle, which is wrapped below.
                return WovControlMethods.DuplicateWupHandle(m_wovHandle, _callerPid, _wupEvent);
            });

            // ownsHandle is true, so disposing the returned EventWaitHandle closes the duplicated
            // handle. The initial state and reset mode given here apply only to the event the
            // constructor creates; after SafeWaitHandle is replaced, waits and sets act on the
            // native handle.
            return new EventWaitHandle(initialState: false, mode: EventResetMode.ManualReset) { SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(eventHandle, true) };
        }

        private EventWaitHandle GetSafeEventHandle(IntPtr handle)
        {
            // ownsHandle is false, so disposing the returned wrapper leaves the native event
            // handle open.
            var safeHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(handle, false);
            // AutoReset here only shapes the constructor's own event; waits then act on the native
            // handle assigned to SafeWaitHandle.
            return new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = safeHandle };
        }
    }
}
