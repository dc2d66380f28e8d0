/*
 * Bundles an Aca2 reports header with its array of results and gives the pair value semantics. The
 * constructor copies the results into a new array, and DeepCopyResults copies each element through
 * its DeepCopy. Equals and GetHashCode compare the header and then the results in order. A null
 * results array is kept as null throughout.
 */
using System.Linq;


namespace MiteRia.Aca2.Aca2Result
{
    public struct AcaDetectionReport
    {
        public AcaDetectionReport(AcaDetectorReportsHeader reportsHeader, AcaDetectorResult[] results)
        {
            AcaDetectorReportsHeader = reportsHeader;
            if (results != null)
            {
                // Copies element by element into a new array, so later changes to the caller's
                // array do not alter this report.
                AcaDetectorResults = new AcaDetectorResult[results.Length];
                for (int i = 0; i < results.Length; i++)
                {
                    AcaDetectorResults[i] = results[i];
                }
            }
            else
            {
                AcaDetectorResults = null;
            }
        }

        public override string ToString()
        {
            string reportsHeader = AcaDetectorReportsHeader.ToString();
            string results = AcaDetectorResults != null ? string.Join(", ", AcaDetectorResults.Select(r => r.ToString())) : "None";
            return $"AcaDetectionReport [Header: {reportsHeader}, Results: {results}]";
        }

        public AcaDetectorReportsHeader AcaDetectorReportsHeader;

        public AcaDetectorResult[] AcaDetectorResults;

        /// <summary>
        /// Make deep copy of results
        /// </summary>
        public AcaDetectorResult[] DeepCopyResults()
        {
            // Null stays null rather than becoming an empty array.
            if (AcaDetectorResults == null)
            {
                return null;
            }

            AcaDetectorResult[] copy = new AcaDetectorResult[AcaDetectorResults.Length];
            for (int i = 0; i < AcaDetectorResults.Length; i++)
            {
                copy[i] = AcaDetectorResults[i].DeepCopy();
            }
            return copy;
        }

        public override int GetHashCode()
        {
            // Combines with 17 and 23: for a header hash h and results r1, r2 the value is ((17 *
            // 23 + h) * 23 + r1) * 23 + r2. A null results array adds nothing, so it hashes the
            // same as an empty one.
            int hash = 17;
            hash = hash * 23 + AcaDetectorReportsHeader.GetHashCode();
            if (AcaDetectorResults != null)
            {
                foreach (var result in AcaDetectorResults)
                {
                    hash = hash * 23 + result.GetHashCode();
                }
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj is AcaDetectionReport other)
            {
                if (!AcaDetectorReportsHeader.Equals(other.AcaDetectorReportsHeader))
                {
                    return false;
                }

                // Two null arrays match, while null against any array, even an empty one, does
                // not.
                if (AcaDetectorResults == null && other.AcaDetectorResults == null)
                {
                    return true;
                }

                if (AcaDetectorResults == null || other.AcaDetectorResults == null)
                {
                    return false;
                }

                if (AcaDetectorResults.Length != other.AcaDetectorResults.Length)
                {
                    return false;
                }

                // Results must match position by position, so the same results in another order
                // are unequal.
                for (int i = 0; i < AcaDetectorResults.Length; i++)
                {
                    if (!AcaDetectorResults[i].Equals(other.AcaDetectorResults[i]))
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
    }
}
