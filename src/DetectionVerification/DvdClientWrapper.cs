/*
 * Wraps the native detection verification calls behind IDvdClientWrapper. Initialize gets a
 * configuration from the factory and passes its header and engine list to the library. The other
 * calls pass structures along with their marshaled sizes and turn the native status into a bool.
 * Initialize must come first. Dispose calls Cleanup only if Initialize got a configuration, and it
 * clears the flag so a second Dispose does nothing.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using MiteRia.Logger;
using static MiteRia.DetectionVerification.DvdTypes;

namespace MiteRia.DetectionVerification
{
    /// <summary>
    /// The detection verification library as the detector feature uses it: every call reports
    /// success as true and logs a failing native status.
    /// </summary>
    public class DvdClientWrapper : IDvdClientWrapper
    {
        /// <summary>
        /// Parameters can only be up to 4096 bytes in size; the reply adds its 4-byte size.
        /// </summary>
        private const uint MaxParameterReplySize = 4096 + sizeof(uint);

        private readonly IDvdMethodsWrapper m_dvdMethods;
        private readonly IDvdInitConfigFactory m_initConfigFactory;
        /// <summary>
        /// This is set only after InitializeWithConfig has been called, so Cleanup runs at most
        /// once per successful Initialize.
        /// </summary>
        private bool m_initialized;

        public DvdClientWrapper(IDvdMethodsWrapper _dvdMethods, IDvdInitConfigFactory _initConfigFactory)
        {
            m_dvdMethods = _dvdMethods;
            m_initConfigFactory = _initConfigFactory;
        }

        public bool Initialize()
        {
            // A false from the factory leaves the library uninitialized. The shown factory returns
            // false when no detector names an engine library.
            if (!m_initConfigFactory.CreateDvdInitConfig(out Calrino_DV_Init_Config initConfig))
            {
                AudioServiceLogger.Instance.LogErrorMessage("No detection verification configuration.", ServiceLogComponentsMask.Detector);
                return false;
            }

            AudioServiceLogger.Instance.LogInfoMessage("Initializing detection verification: " + initConfig + ".", ServiceLogComponentsMask.Detector);
            // The engine list is passed as an array; the factory has already set the header's
            // DetectorInfoCount to the list's length.
            m_dvdMethods.InitializeWithConfig(initConfig.InitConfigHeader, initConfig.DetectorEngineInfoList.ToArray());
            m_initialized = true;
            return true;
        }

        public bool SetStreamFormat(Calrino_DV_Stream_Info _streamInfo)
        {
            // Marshal.SizeOf gives the struct's unmanaged size, which the library receives
            // together with the struct.
            return Succeeded(m_dvdMethods.SetStreamFormat(_streamInfo, (uint)Marshal.SizeOf(_streamInfo)), nameof(SetStreamFormat));
        }

        public bool SetArmed(Calrino_DV_Arm_Configuration _configuration)
        {
            return Succeeded(m_dvdMethods.SetArmed(_configuration, (uint)Marshal.SizeOf(_configuration)), nameof(SetArmed) + " " + _configuration);
        }

        public bool Verify(IntPtr _inputBuffer, uint _inputBufferSize, ref Calrino_DV_Detector_Status _outputStatus, ref uint _bytesReturned)
        {
            return Succeeded(m_dvdMethods.Verify(_inputBuffer, _inputBufferSize, ref _outputStatus, (uint)Marshal.SizeOf(_outputStatus), ref _bytesReturned), nameof(Verify));
        }

        public void Reset()
        {
            // Reset's result is neither checked nor logged.
            m_dvdMethods.Reset();
        }

        public bool SetParameter(Calrino_DV_Set_Parameter _setParameter)
        {
            var buffer = _setParameter.ToByteArray();
            return Succeeded(m_dvdMethods.SetParameter(buffer, (uint)buffer.Length), nameof(SetParameter));
        }

        /// <summary>
        /// The library writes the value's size and then the value; only the value is handed back.
        /// </summary>
        public bool GetParameter(Calrino_DV_Parameter_Info _parameterInfo, ref byte[] _outputBuffer)
        {
            var reply = new byte[MaxParameterReplySize];
            uint bytesReturned = 0;
            // The reply buffer is 4100 bytes: a 4-byte size followed by up to 4096 bytes of value.
            // The parameter info is serialized here only to measure its length.
            if (!Succeeded(m_dvdMethods.GetParameter(_parameterInfo, (uint)_parameterInfo.ToByteArray().Length, ref reply, MaxParameterReplySize, ref bytesReturned), nameof(GetParameter)))
            {
                // On failure the caller's _outputBuffer is left as it was.
                return false;
            }

            // bytesReturned is clamped to the buffer size so that Take never reads past it. For
            // example, 12 returned bytes pass a 4-byte size and 8 bytes of value to
            // ParameterOutputBuffer.
            _outputBuffer = new ParameterOutputBuffer(reply.Take((int)Math.Min(bytesReturned, MaxParameterReplySize)).ToArray()).ParameterData;
            return true;
        }

        public void Dispose()
        {
            if (m_initialized)
            {
                m_dvdMethods.Cleanup();
                m_initialized = false;
            }
        }

        /// <summary>
        /// Any status other than STATUS_SUCCESS, including NTSTATUS warning or informational codes,
        /// counts as failure and is logged in hex with the call's name.
        /// </summary>
        private static bool Succeeded(uint _status, string _call)
        {
            if (_status != (uint)NtStatus.STATUS_SUCCESS)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("{0} failed, status: 0x{1:X}.", _call, _status), ServiceLogComponentsMask.Detector);
                return false;
            }
            return true;
        }
    }
}
