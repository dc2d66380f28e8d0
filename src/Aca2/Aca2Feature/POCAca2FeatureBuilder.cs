/*
 * Sets up an Aca2 feature object. Build first assigns a controller that reaches the detector
 * through the detector feature's RPC proxy. It then assigns an Aca2 RPC proxy that wraps that
 * controller. Any exception is logged and turned into a false result instead of being passed on.
 */
using MiteRia.Aca2.RPC;
using MiteRia.Aca2.Aca2Controlling;
using MiteRia.Detector.Feature;
using MiteRia.Logger;

namespace MiteRia.Aca2.Aca2Feature
{
    public class POCAca2FeatureBuilder : IAca2FeatureBuilder
    {
        /// <summary>
        /// Source of the detector RPC proxy that each controller built here talks through.
        /// </summary>
        private IDetectorFeature m_detectorFeature;

        public POCAca2FeatureBuilder(IDetectorFeature detectorFeature)
        {
            m_detectorFeature = detectorFeature;
        }

        public bool Build(IAca2Feature _aca2Feature)
        {
            bool success = true;

            try
            {
                // The order matters because BuildAca2RpcProxy reads Aca2Controller, so the
                // controller must already be set. If the second step throws, the controller stays
                // assigned on the feature while Build returns false.
                BuildAca2Controller(_aca2Feature);
                BuildAca2RpcProxy(_aca2Feature);
            }
            catch (System.Exception ex)
            {
                success = false;
                AudioServiceLogger.Instance.LogInfoMessage(string.Format("Failed to build {0}, inner msg: {1}.", "Aca2Feature", ex),
                    Logger.ServiceLogComponentsMask.AudioService);
            }

            return success;
        }

        private void BuildAca2Controller(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2Controller = new POCAca2Controller(m_detectorFeature.RpcProxy);
        }

        private void BuildAca2RpcProxy(IAca2Feature _aca2Feature)
        {
            _aca2Feature.Aca2RpcProxy = new RpcAca2Proxy(new RpcServerAca2Wrapper(), _aca2Feature.Aca2Controller);
        }
    }
}
