/*
 * Filters each incoming detection report against this client's configuration and queues a smaller
 * report holding only the results that pass. A result is kept if its detector is in the scene
 * list, if it is the SceneOtherID result, or if it is in the event list and in the begin state.
 * When the filter drops some results, the kept SceneOtherID result takes on the highest score
 * among the dropped ones.
 */
using System.Collections.Generic;
using System.Linq;
using MiteRia.Aca2.Aca2Config;
using MiteRia.Aca2.Aca2Result;
using MiteRia.Feature.ClientLayer.ClientManager;
using MiteRia.Logger;


namespace MiteRia.Aca2.AcaClient
{
    public class AcaClient : ClientTemplate<ulong, AcaConfigStruct, Aca2Result.AcaDetectionReport>
    {
        public AcaClient(ulong _id, IAcaDetectionConfig _config)
            : base(_id, _config, ServiceLogComponentsMask.Aca)
        {

        }

        protected override bool HandleNotificationImpl(AcaDetectionReport _report, AcaConfigStruct _config)
        {
            // Scene-list results pass in any state, but event-list results pass only in
            // ACA_EVENT_BEGIN.
            var results = _report.AcaDetectorResults.Where(result =>
                _config.AcaSceneList.Contains(result.DetectorGuid) || 
                result.DetectorGuid == Aca2Constants.SceneOtherID ||
                (_config.AcaEventList.Contains(result.DetectorGuid) &&
                 result.State == AcaState.ACA_EVENT_BEGIN)).ToList();

            if (results.Any(r => r.DetectorGuid == Aca2Constants.SceneOtherID))
            {
                // If SceneOtherID is the only kept result, no report is queued and false is
                // returned.
                if (results.Count == 1)
                {
                    return false;
                }
                // The score is only updated when the filter actually dropped something.
                if (results.Count != _report.AcaDetectorResults.Length)
                {
                    UpdateSceneOtherScore(_report.AcaDetectorResults.Except(results).ToList(), ref results);
                }
            }

            if (results.Count > 0)
            {
                // The header is rebuilt so that its count matches the filtered array, while the
                // timestamp, privacy and detected fields are copied over unchanged.
                var newReport = new AcaDetectionReport(new AcaDetectorReportsHeader
                {
                    AcaResultCount = (byte) results.Count,
                    Timestamp = _report.AcaDetectorReportsHeader.Timestamp,
                    Privacy = _report.AcaDetectorReportsHeader.Privacy,
                    Detected = _report.AcaDetectorReportsHeader.Detected
                },results.ToArray());
                // Returning true tells the caller that a report was queued.
                m_reportQueue.Enqueue(newReport);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the SceneOtherID entry's score to the larger of its own score and the highest
        /// dropped score. For example, dropped scores of 40 and 70 with an own score of 55 give 70.
        /// </summary>
        private void UpdateSceneOtherScore(List<AcaDetectorResult> _discardedResults, ref List<AcaDetectorResult> _resultsToUpdate)
        {
            var indexToupdate = _resultsToUpdate.FindIndex(result => result.DetectorGuid == Aca2Constants.SceneOtherID);
            var discardedResultsMaxScore = _discardedResults.Max(r => r.Score);
            var resultToUpdate = _resultsToUpdate[indexToupdate];
            resultToUpdate.Score = (short)System.Math.Max(discardedResultsMaxScore, _resultsToUpdate[indexToupdate].Score);
            // The entry is stored back into the list, so the new score takes effect even if the
            // element type is a value type.
            _resultsToUpdate[indexToupdate] = resultToUpdate;
        }
    }
}
