/*
 * Turns each overridden client proxy call into a rejection. Each override first assigns neutral
 * values to its out parameters: zero, false or an empty string. It then returns the error code
 * given at construction, after logging the calling method's name together with that code.
 * Subclasses choose the code only through the constructor, as the MVA decorator does. Calls that
 * are not overridden here go to Version2xApiClientProxyDecorator unchanged.
 */
using MiteRia.Logger;
using MiteRia.Proxy.ClientProxy;
using CalrinoAudioTypes;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MiteRia.Proxy.ClientProxy
{
    using MiteRia.Controllers;
    using MiteRia.DataTypes;
    using MiteRia.MultiPa.WovSessions;
    using System.Runtime.CompilerServices;

    public abstract class NotSupportedIntelClientProxyDecorator : Version2xApiClientProxyDecorator
    {
        #region Public members
        /// <summary>
        /// The error code is fixed for the object's lifetime and is shared by every rejected call.
        /// </summary>
        public NotSupportedIntelClientProxyDecorator(IControl _control, IWovSessionManager _wovSessionManager, eAudioErrorCodes _rejectionErrorCode) : base(_control, _wovSessionManager)
        {
            m_rejectionErrorCode = _rejectionErrorCode;
        }
        #endregion

        #region Protected members
        /// <summary>
        /// Protected so that subclasses can read it. RejectFunctionCall logs this value and returns
        /// it cast to uint.
        /// </summary>
        protected eAudioErrorCodes m_rejectionErrorCode;
        #endregion

        #region Overriden members
        /// <summary>
        /// C# requires every out parameter to be assigned before the method returns. The zeros
        /// therefore give the caller defined values even though the call fails.
        /// </summary>
        public override UInt32 CPAudioFormatQuery(out UInt32 _micChannelsCount, out UInt32 _refChannelsCount, out UInt32 _bitDepth, out UInt32 _containerSize, out UInt32 _rsvd)
        {
            _micChannelsCount = 0;
            _refChannelsCount = 0;
            _bitDepth = 0;
            _containerSize = 0;
            _rsvd = 0;
            return RejectFunctionCall();
        }

        public override UInt32 CPCreateStream(UInt32 _callerPid, string _sharedMemoryName, UInt32 _wovMode, UInt32 _streamType, IntPtr _wupEvent)
        {
            return RejectFunctionCall();
        }

        public override UInt32 CPCreateStream(UInt32 _callerPid, string _ppSharedMemory, string _rawSharedMemory, UInt32 _wovMode, IntPtr _wupEvent)
        {
            return RejectFunctionCall();
        }

        public override UInt32 CPCreateStream(Guid _applicationGuid, UInt32 _callerPid, string _ppSharedMemory, string _rawSharedMemory, UInt32 _wovMode, IntPtr _wupEvent)
        {
            return RejectFunctionCall();
        }

        public override UInt32 CPDestroyStream(UInt32 _callerPid)
        {
            return RejectFunctionCall();
        }

        /// <summary>
        /// Each out value is zeroed before rejecting, so a caller that ignores the status reads
        /// zero scores and positions rather than stale data.
        /// </summary>
        public override UInt32 CPEventQuery(UInt32 _callerPid, out UInt32 _onsetBegin, out UInt32 _onsetEnd, out bool _onsetDiscontinuous, out UInt32 _keyPhraseBegin, out UInt32 _keyPhraseEnd, out UInt32 _discontinuity, out UInt16 _keyPhraseId, out Int16 _svScore, out Int16 _kpdScore)
        {
            _callerPid = 0;
            _onsetBegin = 0;
            _onsetEnd = 0;
            _onsetDiscontinuous = false;
            _keyPhraseBegin = 0;
            _keyPhraseEnd = 0;
            _discontinuity = 0;
            _keyPhraseId = 0;
            _svScore = 0;
            _kpdScore = 0;
            return RejectFunctionCall();
        }

        public override UInt32 CPFarfieldSupportQuery(out bool _isFarfieldSupported)
        {
            _isFarfieldSupported = false;
            return RejectFunctionCall();
        }

        /// <summary>
        /// Nothing is written to _buffer, and _bufferSize keeps the value the caller passed in.
        /// </summary>
        public override UInt32 CPGetBuffer(UInt32 _callerPid, bool _usePpStream, IntPtr _buffer, ref UInt32 _bufferSize)
        {
            return RejectFunctionCall();
        }

        /// <summary>
        /// The ref geometry structure is returned exactly as the caller passed it.
        /// </summary>
        public override UInt32 CPMicArrayQuery(UInt32 _callerPid, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            return RejectFunctionCall();
        }

        /// <summary>
        /// _preprocessingVendor is set to an empty string rather than null, so callers can use it
        /// without a null check.
        /// </summary>
        public override UInt32 CPQuery(Guid _applicationGuid, UInt32 _callerPid, out string _preprocessingVendor, out bool _dspPreprocessingAvailable, out bool _dinglessModeAvailable, out bool _csWupDetectionAvailable, out UInt32 _micArrayChannels, out UInt32 _loopbackChannels, out UInt32 _defaultPreprocessingValue, out UInt32 _ksMicCoordArrayLen)
        {
            _preprocessingVendor = String.Empty;
            _dspPreprocessingAvailable = false;
            _dinglessModeAvailable = false;
            _csWupDetectionAvailable = false;
            _micArrayChannels = 0;
            _loopbackChannels = 0;
            _defaultPreprocessingValue = 0;
            _ksMicCoordArrayLen = 0;
            return RejectFunctionCall();
        }

        public override UInt32 CPStart(UInt32 _callerPid)
        {
            return RejectFunctionCall();
        }

        public override UInt32 CPStop(UInt32 _callerPid, bool _arm)
        {

            return RejectFunctionCall();
        }
        #endregion

        #region Private members
        /// <summary>
        /// CallerMemberName fills _functionName with the name of the calling override. A rejected
        /// CPStart, for example, logs "CPStart rejected. Reason - " followed by the error code
        /// name.
        /// </summary>
        private uint RejectFunctionCall([CallerMemberName] string _functionName = "")
        {
            AudioServiceLogger.Instance.LogErrorMessage(string.Format("{0} rejected. Reason - {1}.", _functionName, m_rejectionErrorCode), Logger.ServiceLogComponentsMask.AudioService);
            return (uint)m_rejectionErrorCode;
        }
        #endregion
    }
}
