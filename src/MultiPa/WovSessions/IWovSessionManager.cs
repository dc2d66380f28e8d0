namespace MiteRia.MultiPa.WovSessions
{
    /// <summary>
    /// Tracks one wake-on-voice session per assistant and routes stream calls by caller process id.
    /// </summary>
    public interface IWovSessionManager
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
    }
}
