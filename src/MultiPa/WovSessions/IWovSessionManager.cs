namespace MiteRia.MultiPa.WovSessions
{
    /// <summary>
    /// Tracks one wake-on-voice session per assistant and routes stream calls by caller process id.
    /// </summary>
    public interface IWovSessionManager : System.IDisposable
    {
        void Initialize(Controllers.IControl _control, Controllers.IStreamAndNotificationReader _sanReader);

        /// <summary>
        /// With the default, only an active session is returned; pass false to also match inactive
        /// ones.
        /// </summary>
        IWovSession GetWovSession(PersonalAssistant _assistant, bool _activeOnly = true);
        
        CalrinoAudioTypes.eAudioErrorCodes AddWovSession(IWovSession _session);

        CalrinoAudioTypes.eAudioErrorCodes CreateStream(uint _pid);
        
        CalrinoAudioTypes.eAudioErrorCodes DestroyStream(uint _pid);

        CalrinoAudioTypes.eAudioErrorCodes EventQuery(uint _pid, ref DataTypes.StreamingSession.DetectionData _detectionData);

        /// <summary>
        /// The arm flag is passed with the stop request rather than implied by it.
        /// </summary>
        CalrinoAudioTypes.eAudioErrorCodes StopStream(uint _pid, bool _arm);

        CalrinoAudioTypes.eAudioErrorCodes StartStream(uint _pid);

        Controllers.IStreamAndNotificationReader GetStreamAndNotificationReader();

        /// <summary>
        /// Both overloads take the device configuration; this one limits the work to the given
        /// sessions.
        /// </summary>
        CalrinoAudioTypes.eAudioErrorCodes ConfigurePpDllClients(System.Collections.Generic.IEnumerable<IWovSession> _sessions, DataTypes.KsStatus _deviceConfiguration);

        void RemoveSessionsOwnedByTheUser(uint _sid);

        void RemoveUnsubcribedSessions();

        void ConfigurePpDllClients(DataTypes.KsStatus _deviceConfiguration);

        void RemoveSession(IWovSession _session);

        /// <summary>
        /// A copy of the WoV configuration in use, for a caller to change and hand back through
        /// UpdateWovConfiguration.
        /// </summary>
        IWovConfiguration GetWovConfiguration();

        void UpdateWovConfiguration(IWovConfiguration _configuration);

        /// <summary>
        /// Ends the HWKWS streams of the assistants whose language no longer matches.
        /// </summary>
        void HandleHwkwsLanguagePriority();

        /// <summary>
        /// Reports an error to every session's client.
        /// </summary>
        void SignalError(CalrinoAudioTypes.eAudioErrorCodes _errorCode);
    }
}
