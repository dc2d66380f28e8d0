/*
 * Parses a detector engine status payload into an Aca2 reports header followed by a count of
 * fixed-size result records. It checks that the payload is large enough for the header, then reads
 * the header to learn the result count. It checks again for header plus all results, then builds
 * each result from its offset. Results come back through out parameters, and any size shortfall
 * throws ArgumentOutOfRangeException before anything is assigned.
 */
using MiteRia.Detector;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;


namespace MiteRia.Aca2.Aca2Result
{
    public class Aca2ResultInterpreter : IAca2ResultInterpreter
    {
        public void GetAcaStatusFromDetectorStatus(Calrino_Detector_Engine_Status _detectorEngineStatus, out AcaDetectorReportsHeader _acaDetectorReportsHeader, out AcaDetectorResult[] _acaDetectorResults)
        {
            if (_detectorEngineStatus.PayloadSize < Marshal.SizeOf<AcaDetectorReportsHeader>())
            {
                throw new ArgumentOutOfRangeException("Detector status payload is too small for header,"
                                                        + $" expected: {Marshal.SizeOf<AcaDetectorReportsHeader>()}, actual {_detectorEngineStatus.PayloadSize}.");
            }

            var reportsHeader = new AcaDetectorReportsHeader(_detectorEngineStatus.Payload);
            AudioServiceLogger.Instance.LogVerboseMessage($"Received Aca2 reports header: {reportsHeader}.", ServiceLogComponentsMask.AudioService);

            var results = new List<AcaDetectorResult>();


            // Example: if the header were 8 bytes and each result 12, a count of 3 would need 8 +
            // 12 * 3 = 44 bytes.
            var expectedReportsSize = Marshal.SizeOf(reportsHeader) + Marshal.SizeOf<AcaDetectorResult>() * reportsHeader.AcaResultCount;
            // Both the declared PayloadSize and the real array length are checked, since either
            // being short would make a later read run past the data.
            if (_detectorEngineStatus.PayloadSize < expectedReportsSize ||
                _detectorEngineStatus.Payload.Length < expectedReportsSize)
            {
                throw new ArgumentOutOfRangeException("Detector status payload is too small for payload,"
                                                        + $" expected: {expectedReportsSize},"
                                                        + $" actual payload size: {_detectorEngineStatus.PayloadSize}"
                                                        + $" array length: {_detectorEngineStatus.Payload.Length}.");
            }

            for (byte resultsIndex = 0; resultsIndex < reportsHeader.AcaResultCount; resultsIndex++)
            {
                // Result i starts at header size + i * result size, and every byte from there to
                // the end of the payload is passed in.
                results.Add(new AcaDetectorResult(_detectorEngineStatus.Payload
                                                                    .Skip(Marshal.SizeOf<AcaDetectorReportsHeader>() + resultsIndex * Marshal.SizeOf<AcaDetectorResult>())
                                                                    .ToArray()));

                AudioServiceLogger.Instance.LogVerboseMessage($"Parsed Aca2 result {resultsIndex}: {results.Last()}.", ServiceLogComponentsMask.AudioService);
            }

            _acaDetectorReportsHeader = reportsHeader;
            _acaDetectorResults = results.ToArray();
        }
    }
}
