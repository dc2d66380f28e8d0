/*
 * Serves the client-facing wake-on-voice stream API. A client first calls CPQuery, which reads
 * kernel-streaming status, auto-subscribes a default assistant when none is registered, and
 * records the caller's pid against its application guid. The create-stream overloads then resolve
 * the assistant through that pid mapping, duplicate the caller's wake event handle and build a
 * WovSession around a streaming manager from the factory. Start, stop, destroy, buffer and event
 * calls forward to the session manager by pid. Every public method returns an eAudioErrorCodes
 * value cast to uint, and several catch exceptions, log them and return an error code instead of
 * throwing.
 */
using System;
using MiteRia.DataTypes;
using MiteRia.Logger;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.Controllers;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.Misc;
using MiteRia.MultiPa;
using MiteRia.MultiPa.WovSessions;
using MiteRia.Proxy.MultiPaSetupProxy;
using CalrinoAudioTypes;

namespace MiteRia.Proxy.ClientProxy
{
    /// <summary>
    /// All public members except CPApiVersionQuery are virtual, so derived proxies can override
    /// individual calls while reusing the pid mapping and session handling kept here.
    /// </summary>
    public abstract class IntelClientProxyImplementation : IIntelClientProxy
    {
        private const string PreprocessingVendor = "Intel";

        private readonly IControl m_control;
        private readonly IStreamingManagerFactory m_streamingManagerFactory;
        private readonly IWovSessionManager m_wovSessionManager;
        /// <summary>
        /// Maps a caller process id to the application guid it supplied. CPQuery writes it after a
        /// successful subscription, the guid-taking CPCreateStream overload writes it
        /// unconditionally, and GetAssistantInfo reads it. A repeated pid overwrites the earlier
        /// guid. The concurrent type lets separate calls read and write it without an external
        /// lock.
        /// </summary>
        private readonly ConcurrentDictionary<uint, Guid> m_pidAndGuidDictionary; 

        /// <summary>
        /// Version pair set once in the constructor and only read back by CPApiVersionQuery.
        /// </summary>
        private uint m_major;
        private uint m_minor;

        public IntelClientProxyImplementation(uint _major, uint _minor, IControl _control, IWovSessionManager _wovSessionManager, IStreamingManagerFactory _streamingManagerFactory = null)
        {
            m_major = _major;
            m_minor = _minor;
            m_control = _control;
            // Callers may inject a factory; without one, a default StreamingManagerFactory bound
            // to the same control object is built.
            m_streamingManagerFactory = _streamingManagerFactory ?? new StreamingManagerFactory(m_control);
            m_wovSessionManager = _wovSessionManager;
            m_pidAndGuidDictionary = new ConcurrentDictionary<uint, Guid>();
        }

        /// <summary>
        /// Usually the first call a client makes, because the create-stream and buffer paths fail
        /// with MISSING_QUERY_FUNCTION_CALL until a pid entry exists. Steps run in order: check
        /// that KS control is active, read KS status, log it, subscribe an assistant, then record
        /// the pid mapping. Every out parameter is assigned on each path.
        /// </summary>
        public virtual uint CPQuery(Guid _applicationGuid, uint _callerPid,
            out string _preprocessingVendor,
            out bool _dspPreprocessingAvailable,
            out bool _dinglessModeAvailable,
            out bool _csWupDetectionAvailable,
            out uint _micArrayChannels, 
            out uint _loopbackChannels, 
            out uint _defaultPreprocessingValue,
            out uint _ksMicCoordArrayLen
            )
        {
            var ret = eAudioErrorCodes.AUDIO_SUCCESS;

            // The vendor output is PreprocessingVendor on every path.
            _preprocessingVendor = PreprocessingVendor;

            AudioServiceLogger.Instance.LogInfoMessage("Query data request.", ServiceLogComponentsMask.AudioService);
            // An inactive KS control skips straight to the else branch, which zeroes or clears
            // every capability output.
            if (!m_control.IsKsControlActive)
            {
                ret = eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }

            if (ret == eAudioErrorCodes.AUDIO_SUCCESS)
            {
                // Dingless mode is reported as available whenever KS control is active, even if a
                // later step fails; the catch block leaves it true.
                _dinglessModeAvailable = true;
                try
                {
                    ushort bitDepth, availableBits;
                    EndpointDeviceData targetDeviceData;
                    // GetKsStatus writes the remaining capability outputs directly. When it
                    // returns false, the method returns HARDWARE_NOT_ENABLED early and the pid
                    // mapping is not recorded.
                    if (!m_control.GetKsStatus(out _csWupDetectionAvailable, out _dspPreprocessingAvailable, out _micArrayChannels, out _loopbackChannels, out _ksMicCoordArrayLen, out bitDepth, out availableBits, out targetDeviceData))
                    {
                        AudioServiceLogger.Instance.LogMessage("WoV device is not active!", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                        _defaultPreprocessingValue = 0;
                        return (uint)eAudioErrorCodes.AUDIO_ERROR_HARDWARE_NOT_ENABLED;
                    }
                    _defaultPreprocessingValue = 1; //Default is to use preprocessing

                    var queryLog = "Query data:\n\tPP vendor: " + _preprocessingVendor + "\n" +
                            $"\tCS detection available: {_csWupDetectionAvailable}\n" +
                            $"\tPP available: {_dspPreprocessingAvailable}\n" +
                            $"\tMic channels: {_micArrayChannels}\n" +
                            $"\tLoopback channels: {_loopbackChannels}\n" +
                            $"\tMic valid bit depth: {bitDepth}, container size {availableBits}\n" +
                            "\tDevice name: " + targetDeviceData.FriendlyName;
                    AudioServiceLogger.Instance.LogInfoMessage(queryLog, ServiceLogComponentsMask.AudioService);

                    // A subscription failure still returns the capability outputs already filled
                    // in. The pid mapping is not stored, so a later create-stream call from this
                    // pid fails in GetAssistantInfo.
                    var subscriptionResult = SubscribeAssistantForOldApi();
                    if (subscriptionResult != MultiPaSetupErrorCodes.MultiPaSuccess)
                    {
                        AudioServiceLogger.Instance.LogMessage($"Failed to subscribe assistant for old Api support: {subscriptionResult}.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                        ret = eAudioErrorCodes.AUDIO_ERROR_ASSISTANT_NOT_SUBSCRIBED;
                    }
                    else
                    {
                        //Setting at least one guid from WoV installer is required for proper stream creation.
                        m_pidAndGuidDictionary[_callerPid] = _applicationGuid;
                    }
                }
                catch (Exception _e)
                {
                    // Exceptions reset every numeric and capability output but leave the vendor
                    // string and the dingless flag as already set.
                    AudioServiceLogger.Instance.LogMessage("Failed to query driver data! Inner message: " + _e.ToString(), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    ret = eAudioErrorCodes.AUDIO_ERROR_OTHER;
                    _csWupDetectionAvailable = false;
                    _dspPreprocessingAvailable = false;
                    _micArrayChannels = 0;
                    _loopbackChannels = 0;
                    _defaultPreprocessingValue = 0;
                    _ksMicCoordArrayLen = 0;
                }
            }
            else
            {
                _csWupDetectionAvailable = false;
                _dinglessModeAvailable = false;
                _dspPreprocessingAvailable = false;
                _micArrayChannels = 0;
                _loopbackChannels = 0;
                _defaultPreprocessingValue = 0;
                _ksMicCoordArrayLen = 0;
            }

            return (uint)ret;
        }

        /// <summary>
        /// Reads the geometry into a local struct and converts it to the fixed-size wrapper. On
        /// failure, the ref argument is left as the caller passed it and FEATURE_NOT_AVAILABLE is
        /// returned.
        /// </summary>
        public virtual uint CPMicArrayQuery(uint _callerPid, ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Query mic array request.", ServiceLogComponentsMask.AudioService);

            var ret = (uint)eAudioErrorCodes.AUDIO_SUCCESS;

            var micArrayGeometry = default(INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY);
            if (!m_control.GetMicArray(ref micArrayGeometry))
            {
                ret = (uint)eAudioErrorCodes.AUDIO_ERROR_FEATURE_NOT_AVAILABLE;
            }
            else
            {
                _micArrayGeometry = micArrayGeometry.ToFixedSizeArrayWrapper();
            }

            return ret;
        }

        /// <summary>
        /// Stores or overwrites the pid-to-guid mapping before creating the stream, so this
        /// overload does not depend on an earlier CPQuery for the mapping. The stream type is
        /// always eRaw.
        /// </summary>
        public virtual uint CPCreateStream(Guid _applicationGuid, uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wovMode, IntPtr _wupEvent)
        {
            m_pidAndGuidDictionary[_callerPid] = _applicationGuid;
            return CPCreateStreamInternal(_callerPid, _ppSharedMemory, _rawSharedMemory, _wovMode, eStreamType.eRaw, _wupEvent);
        }

        /// <summary>
        /// The numeric stream type is cast directly to eStreamType. Only ePreprocessed routes the
        /// name to the preprocessed slot; any other value, including one outside the enum, routes
        /// it to the raw slot. The unused slot stays an empty string. For example, ePreprocessed
        /// with "X" passes pp "X" and raw "".
        /// </summary>
        public virtual uint CPCreateStream(uint _callerPid, string _sharedMemoryName, uint _wupMode, uint _streamType, IntPtr _wupEvent)
        {
            var ppMemName = string.Empty;
            var rawMemName = string.Empty;
            var type = (eStreamType)_streamType;

            if (type == eStreamType.ePreprocessed)
            {
                ppMemName = _sharedMemoryName;
            }
            else
            {
                rawMemName = _sharedMemoryName;
            }

            return CPCreateStreamInternal(_callerPid, ppMemName, rawMemName, _wupMode, type, _wupEvent);
        }

        /// <summary>
        /// Passes both memory names through with type eRaw and relies on a pid mapping made
        /// earlier.
        /// </summary>
        public virtual uint CPCreateStream(uint _callerPid, string _ppSharedMemory, string _rawSharedMemory, uint _wupMode, IntPtr _wupEvent)
        {
            return CPCreateStreamInternal(_callerPid, _ppSharedMemory, _rawSharedMemory, _wupMode, eStreamType.eRaw, _wupEvent);
        }

        public virtual uint CPDestroyStream(uint _callerPid)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Destroy stream request.", ServiceLogComponentsMask.AudioService);

            try
            {
                // Success is reported whenever DestroyStream returns without throwing; any
                // exception becomes AUDIO_ERROR_OTHER.
                m_wovSessionManager.DestroyStream(_callerPid);
                return (uint)eAudioErrorCodes.AUDIO_SUCCESS;
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Destroy stream request failed.\n{e}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return (uint)eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }
        }

        public virtual uint CPStart(uint _callerPid)
        {
            AudioServiceLogger.Instance.LogInfoMessage("Start stream request.", ServiceLogComponentsMask.AudioService);

            try
            {
                // The session manager's code is returned unchanged; this method only adds logging
                // around it.
                var result = m_wovSessionManager.StartStream(_callerPid);
                if (result == eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    AudioServiceLogger.Instance.LogInfoMessage("Streaming session started.", ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    AudioServiceLogger.Instance.LogMessage($"Failed to start streaming session, result: {result}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                }
                return (uint)result;
            }
            catch (Exception _e)
            {
                AudioServiceLogger.Instance.LogMessage("Failed to start the audio stream! Inner message: " + _e.ToString(), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return (uint)eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }
        }

        public virtual uint CPStop(uint _callerPid, bool _arm)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Stop stream request. Re-arm: {_arm}", ServiceLogComponentsMask.AudioService);
            try
            {
                // The re-arm flag is forwarded as is. Only the exception message, not the stack
                // trace, is logged here.
                return (uint)m_wovSessionManager.StopStream(_callerPid, _arm);
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to stop the stream.\n" + e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return (uint)eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }
        }

        public virtual uint CPGetBuffer(uint _callerPid, bool _usePpStream, IntPtr _buffer, ref uint _bufferSize)
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Get buffer request.", ServiceLogComponentsMask.AudioService);
            try
            {
                PersonalAssistant assistant;
                // Needs the same pid mapping and model check as stream creation, and any failure
                // code from that check is returned directly.
                var getAssistantResult = GetAssistantInfo(_callerPid, out assistant);
                if (getAssistantResult != eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    return (uint)getAssistantResult;
                }

                // No session for the assistant yields UNKNOWN_DETECTION_MODE. Otherwise the
                // session copies preprocessed or raw data into the caller's buffer and may update
                // _bufferSize through the ref.
                var streamingSession = m_wovSessionManager.GetWovSession(assistant, true);
                if (streamingSession != null)
                {
                    if (_usePpStream)
                    {
                        streamingSession.GetPpData(_buffer, ref _bufferSize);
                    }
                    else
                    {
                        streamingSession.GetRawData(_buffer, ref _bufferSize);
                    }
                }
                else
                {
                    return (uint)eAudioErrorCodes.AUDIO_ERROR_UNKNOWN_DETECTION_MODE;
                }

                // This can only be AUDIO_SUCCESS here, because any other value returned earlier.
                return (uint)getAssistantResult;
            }
            catch (Exception _e)
            {
                AudioServiceLogger.Instance.LogMessage("An error occurred while trying to get buffer.\n" + _e.Message, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return (uint)eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }
        }

        public virtual uint CPEventQuery(uint _callerPid, out uint _onsetBegin, out uint _onsetEnd, out bool _onsetDiscontinuous, out uint _keyPhraseBegin, out uint _keyPhraseEnd, out uint _discontinuity,
            out ushort _keyPhraseId, out short _svScore, out short _kpdScore)
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"Event query request, pid: {_callerPid}.", ServiceLogComponentsMask.AudioService);

            var detectionData = new DetectionData();

            // Outputs are copied from detectionData whatever ret is, so on failure they hold
            // whatever EventQuery left in the freshly constructed struct.
            var ret = m_wovSessionManager.EventQuery(_callerPid, ref detectionData);
            _onsetBegin = detectionData.OnsetBufferBeginInFrames;
            _onsetEnd = detectionData.OnsetBufferEndInFrames;
            _onsetDiscontinuous = detectionData.OnsetBufferDiscontinuous;
            _keyPhraseBegin = detectionData.KeyPhraseBeginInFrames;
            _keyPhraseEnd = detectionData.KeyPhraseEndInFrames;
            _discontinuity = ConversionHelper.ToUint(detectionData.DiscontinuityDetected);
            _keyPhraseId = detectionData.KpId;
            _svScore = detectionData.SvScore;
            _kpdScore = detectionData.KpScore;

            return (uint)ret;
        }

        public virtual uint CPFarfieldSupportQuery(out bool _isFarfieldSupported)
        {
            // Always reports success; only the flag comes from the control.
            _isFarfieldSupported = m_control.GetFarfieldEnabled();
            return (uint)eAudioErrorCodes.AUDIO_SUCCESS;
        }

        public virtual uint CPAudioFormatQuery(out uint _micChannelsCount, out uint _refChannelsCount, out uint _bitDepth, out uint _containerSize, out uint _rsvd)
        {
            var result = eAudioErrorCodes.AUDIO_SUCCESS;

            // Bit depth and container size keep these 16-bit defaults when GetKsStatus returns
            // false or throws. The channel counts are passed straight to GetKsStatus as out
            // arguments, so they take whatever it writes.
            _micChannelsCount = 0;
            _refChannelsCount = 0;
            _bitDepth = 16;
            _containerSize = 16;
            _rsvd = 0;

            try
            {
                ushort bitDepth, availableBits;
                EndpointDeviceData targetDeviceData;
                bool csDetectionAvailable, preprocessingAvailable;
                // Receives the fifth status value, which this method does not use.
                uint loopbackBufferSize;
                if (m_control.GetKsStatus(out csDetectionAvailable, out preprocessingAvailable, out _micChannelsCount, out _refChannelsCount, out loopbackBufferSize, out bitDepth, out availableBits, out targetDeviceData))
                {
                    // availableBits fills the container size and bitDepth fills the valid bit
                    // depth, the same pairing CPQuery logs as "valid bit depth, container size".
                    _containerSize = availableBits;
                    _bitDepth = bitDepth;
                }
                else
                {
                    AudioServiceLogger.Instance.LogMessage("Failed to query format!", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                    result = eAudioErrorCodes.AUDIO_ERROR_OTHER;
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogMessage($"Failed to query audio format:\n{e}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                result = eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }

            return (uint)result;
        }

        public uint CPApiVersionQuery(out uint _major, out uint _minor)
        {
            _major = m_major;
            _minor = m_minor;
            AudioServiceLogger.Instance.LogVerboseMessage($"Intel Wov API version: {_major}.{_minor}.", ServiceLogComponentsMask.AudioService);
            return (uint) eAudioErrorCodes.AUDIO_SUCCESS;
        }

        /// <summary>
        /// Checks run in a fixed order: microphone access, assistant lookup, existing-session
        /// check, manager creation, handle duplication, session construction, registration, then
        /// stream creation. Each failure returns its own code before later steps run.
        /// </summary>
        private uint CPCreateStreamInternal(uint _callerPid, string _ppMemoryName, string _rawMemoryName, uint _wupMode, eStreamType _streamType, IntPtr _wupEvent)
        {
            AudioServiceLogger.Instance.LogInfoMessage($"Create stream request, pid: {_callerPid}.", ServiceLogComponentsMask.AudioService);
            try
            {
                if (!m_control.GetMicrophoneAccessVerifier().GetMicrophoneAccessibility())
                {
                    return (uint) eAudioErrorCodes.AUDIO_ERROR_MICROPHONE_MUTED;
                }

                PersonalAssistant assistant;
                var result = GetAssistantInfo(_callerPid, out assistant);
                if (result != eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    return (uint)result;
                }

                var session = m_wovSessionManager.GetWovSession(assistant, true);

                if (session != null)
                {
                    // An existing session for this assistant blocks a second create and returns
                    // PENDING rather than replacing the session.
                    return (uint)eAudioErrorCodes.AUDIO_ERROR_PENDING;
                }

                var manager = m_streamingManagerFactory.Create(assistant, _ppMemoryName, _rawMemoryName);
                var duplicatedHandle = m_control.GetDriverController().DuplicateHandle(_callerPid, _wupEvent);
                if (duplicatedHandle == null)
                {
                    return (uint)eAudioErrorCodes.AUDIO_ERROR_INVALID_ARGUMENT;
                }

                // Process.GetProcessById throws ArgumentException when no process has that id,
                // which the general handler turns into AUDIO_ERROR_OTHER. The caller's Windows
                // session id is stored in the WovSession.
                var process = Process.GetProcessById((int) _callerPid);
                session = new WovSession(assistant, _callerPid, process.SessionId, (eIntcSpeechMode)_wupMode, manager, duplicatedHandle);
                result = m_wovSessionManager.AddWovSession(session);

                if (result == eAudioErrorCodes.AUDIO_SUCCESS)
                {
                    result = m_wovSessionManager.CreateStream(_callerPid);
                    if (result != eAudioErrorCodes.AUDIO_SUCCESS)
                    {
                        // Rolls back the registration when CreateStream fails, so the failed
                        // session is not left in the session manager.
                        m_wovSessionManager.RemoveSession(session);
                    }
                }

                return (uint)result;
            }
            catch (UnauthorizedAccessException)
            {
                return (uint)eAudioErrorCodes.AUDIO_ERROR_FEATURE_NOT_AVAILABLE;
            }
            catch (Exception _e)
            {
                AudioServiceLogger.Instance.LogMessage("Failed to create an audio stream! Inner message: " + _e.ToString(), EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return (uint)eAudioErrorCodes.AUDIO_ERROR_OTHER;
            }
        }

        /// <summary>
        /// Resolves a pid to an assistant in four steps: the pid must be mapped; a configuration
        /// whose assistant id equals the mapped guid is preferred; otherwise the auto-subscribe
        /// assistant's configuration is used; and the chosen configuration needs Pdt set or at
        /// least one Udt entry. For example, a pid mapped to a guid absent from the configuration,
        /// with an auto-subscribe entry whose Pdt is true, resolves to the auto-subscribe
        /// assistant.
        /// </summary>
        private eAudioErrorCodes GetAssistantInfo(uint _pid, out PersonalAssistant _assistant)
        {
            _assistant = null;
            if (!m_pidAndGuidDictionary.ContainsKey(_pid))
            {
                AudioServiceLogger.Instance.LogMessage("Missing audio query function call.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return eAudioErrorCodes.AUDIO_ERROR_MISSING_QUERY_FUNCTION_CALL;
            }

            var assistants = m_wovSessionManager.GetWovConfiguration().GetPaConfigurations();
            // The dictionary is read again by indexer after the ContainsKey check, so the guid
            // used is whatever the entry holds at that moment.
            var config = assistants.FirstOrDefault(j => j.Assistant.Id.Equals(m_pidAndGuidDictionary[_pid]));
            //If guid was not found, try auto subscribe one.
            if (config == null)
            {
                config = assistants.FirstOrDefault(j => j.Assistant.Id.Equals(PersonalAssistant.AutoSubscribeGuid));
            }
            if (config == null)
            {
                AudioServiceLogger.Instance.LogMessage($"There is no PA Guid associated with PID: {_pid}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return eAudioErrorCodes.AUDIO_ERROR_ASSISTANT_NOT_SUBSCRIBED;
            }

            if (!config.Pdt && !config.Udt.Any()) 
            {
                AudioServiceLogger.Instance.LogMessage($"Assistant associated with PID: {_pid} not registered for notification.", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService);
                return eAudioErrorCodes.AUDIO_ERROR_NO_MODEL;
            }

            _assistant = config.Assistant;
            return eAudioErrorCodes.AUDIO_SUCCESS;
        }

        private MultiPaSetupErrorCodes SubscribeAssistantForOldApi()
        {
            // Does nothing and reports success when any assistant is already registered; the
            // auto-subscription happens only on an empty registration list.
            if (m_wovSessionManager.GetWovConfiguration().GetRegisteredAssistants(false).Count != 0)
            {
                return MultiPaSetupErrorCodes.MultiPaSuccess;
            }

            var setupProxyImplementation = new IntelMultiPaSetupProxyImplementation(m_wovSessionManager);
            AudioServiceLogger.Instance.LogVerboseMessage("Old Api: subscribing assistant.", ServiceLogComponentsMask.AudioService);
            uint language = 1033; //English
            var vendorName = "Echo";
            GetVendorAndLanguage(ref vendorName, ref language);
            // PDT registration runs only after a successful subscribe, and its code becomes the
            // result. Both calls use PersonalAssistant.AutoSubscribeGuid, the same guid
            // GetAssistantInfo falls back to.
            MultiPaSetupErrorCodes ret = (MultiPaSetupErrorCodes)setupProxyImplementation.AssistantSubscribe(PersonalAssistant.AutoSubscribeGuid, vendorName, language);
            if (ret == MultiPaSetupErrorCodes.MultiPaSuccess)
            {
                ret = (MultiPaSetupErrorCodes)setupProxyImplementation.RegisterPdt(PersonalAssistant.AutoSubscribeGuid, 0);
            }

            return ret;
        }

        /// <summary>
        /// Derives both values from the folder layout of the DSP blob path. The blob's parent
        /// folder is the language folder, and the vendor folder sits two levels above it. For
        /// root\V\x\L\blob, the language folder is L and the vendor is V. Both ref values stay
        /// unchanged unless the path is non-empty and the parsed language id is greater than zero.
        /// </summary>
        private void GetVendorAndLanguage(ref string _vendorName, ref uint _language)
        {
            var dataBlobPath = m_control.GetRegistryController().GetDspBlobPath();
            if (!string.IsNullOrEmpty(dataBlobPath))
            {
                try
                {
                    var languageFolder = Directory.GetParent(dataBlobPath);
                    var vendorFolder = Directory.GetParent(Directory.GetParent(languageFolder.FullName).FullName);
                    var language = ConversionHelper.GetLanguageId(languageFolder.Name);
                    if (language > 0)
                    {
                        _language = language;
                        _vendorName = vendorFolder.Name;
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogMessage(
                            $"Unable to determine desired vendor name and language from intelDataBlobObjPath: {dataBlobPath}. Default values will be used.", EventLogEntryType.Error,
                            ServiceLogComponentsMask.AudioService);
                    }
                }
                catch (Exception e)
                {
                    // Any exception while walking the path, such as too few parent folders, is
                    // logged, and the caller's default vendor and language are kept.
                    AudioServiceLogger.Instance.LogMessage(
                        $"Invalid path provided in intelDataBlobObjPath registry key: {dataBlobPath}.\n Inner message: {e}", EventLogEntryType.Error,
                        ServiceLogComponentsMask.AudioService);
                }
            }
        }
    }
}
