using CalrinoAudioTypes;
using MiteRia.MultiPa.WovSessions;
using System.Threading;

namespace MiteRia.EndpointTracking
{
    /// <summary>
    /// Will return endpoint migration error only after a given timout
    /// When there is another error that is not success it will overwrite the endpoint migration error cache.
    /// The reason this policy is useful is to prevent latency (caused by opening other endpoint), which might cause a to fail validation of the kwd
    /// </summary>
    public class ReprotEndpointMigrationErrorAfterTimoutPolicy : IEndpointMigrationErrorReportingPolicy
    {
        /// <summary>
        /// Latest error seen. AUDIO_SUCCESS means nothing is pending.
        /// </summary>
        private eAudioErrorCodes m_latestErrorCode;
        private readonly IWovSessionManager m_wovSessionManager;
        private readonly Timer m_timer;
        private readonly int m_timerDueTime;

        public ReprotEndpointMigrationErrorAfterTimoutPolicy(IWovSessionManager _wovSessionManager, int _timerDueTime)
        {
            m_wovSessionManager = _wovSessionManager;
            // Created with no due time, so the timer stays idle until SetError arms it.
            m_timer = new Timer(ReportError);
            m_timerDueTime = _timerDueTime;
            m_latestErrorCode = eAudioErrorCodes.AUDIO_SUCCESS;
        }
        

        public void Reset()
        {   
            m_latestErrorCode = eAudioErrorCodes.AUDIO_SUCCESS;
            // An infinite due time disarms a pending report.
            m_timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void SetError(eAudioErrorCodes _errorCode)
        {
            // Success clears the cached code without stopping the timer. The callback then sees no
            // migration and reports nothing.
            m_latestErrorCode = _errorCode;
            // Any other error is reported at once and replaces a pending migration, so the timer
            // will not report migration afterwards.
            if (_errorCode != eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION && _errorCode != eAudioErrorCodes.AUDIO_SUCCESS)
            {
                m_wovSessionManager.SignalError(_errorCode);
                return;
            }
            
            // A repeated migration error restarts the wait. With a due time of 2000 ms, errors at
            // 0 and 1500 ms report at 3500 ms.
            if (_errorCode == eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION)
            {
                // The timer fires once, after the due time
                m_timer.Change(m_timerDueTime, Timeout.Infinite);
            }
        }

        private void ReportError(object _state)
        {
            // Reports only if migration is still the latest code, then clears it so the error is
            // reported once.
            if (m_latestErrorCode == eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION)
            {
                m_wovSessionManager.SignalError(eAudioErrorCodes.AUDIO_ERROR_ENDPOINT_MIGRATION);
                m_latestErrorCode = eAudioErrorCodes.AUDIO_SUCCESS;
            }            
        }
    }
}
