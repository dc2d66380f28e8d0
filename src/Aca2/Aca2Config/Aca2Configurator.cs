/*
 * Builds ACA configuration blobs through the config library wrapper and sends each to the detector
 * over RPC. The firmware stage always runs before the software stage. For each stage the wrapper
 * fills a byte list. An empty list skips that stage with an info log. Otherwise the bytes are
 * wrapped in a memory handle and passed with their length to SetParameter. Any status other than
 * detection success throws InvalidOperationException, so a firmware failure stops the call before
 * the software stage is attempted.
 */
using System;
using System.Collections.Generic;
using MiteRia.Aca2.Aca2Config.Aca2ConfigDll;
using MiteRia.DataTypes;
using MiteRia.Detector.RPC;
using MiteRia.Logger;

namespace MiteRia.Aca2.Aca2Config
{
    /// <summary>
    /// ACA2 configurator.
    /// </summary>
    public class Aca2Configurator : IAca2Configurator
    {
        /// <summary>
        /// ACA2 config dynamic library wrapper.
        /// </summary>
        private readonly IAca2ConfigDllWrapper m_aca2ConfigDllWrapper;

        /// <summary>
        /// Detector RPC proxy.
        /// </summary>
        private readonly IRpcDetectorProxy m_rpcDetectorProxy;

        /// <summary>
        /// ACA2 configurator constructor.
        /// </summary>
        /// <param name="_aca2ConfigDllWrapper">ACA2 config dynamic library wrapper.</param>
        /// <param name="_rpcDetectorProxy">Detector RPC proxy.</param>
        public Aca2Configurator(IAca2ConfigDllWrapper _aca2ConfigDllWrapper,
            IRpcDetectorProxy _rpcDetectorProxy)
        {
            m_aca2ConfigDllWrapper = _aca2ConfigDllWrapper;
            m_rpcDetectorProxy = _rpcDetectorProxy;
        }

        /// <see cref="IAca2Configurator.ConfigureAca"/>
        public void ConfigureAca(List<Guid> _acaSceneList, List<Guid> _acaEventList)
        {
            // If this stage throws, the software stage below never runs and the exception reaches
            // the caller unchanged.
            ConfigureStage(Aca2ConfigTypes.ConfigurationBlobVersion.FIRMWARE);
            AudioServiceLogger.Instance.LogVerboseMessage("Aca2 FW configured.");

            ConfigureStage(Aca2ConfigTypes.ConfigurationBlobVersion.SOFTWARE);
            AudioServiceLogger.Instance.LogVerboseMessage("Aca2 SW configured.");
        }

        private void ConfigureStage(Aca2ConfigTypes.ConfigurationBlobVersion _blobVersion)
        {
            List<byte> blobToSet = new List<byte>();
            // The wrapper fills the list through the ref argument; an empty list means there is no
            // blob to set for this version.
            m_aca2ConfigDllWrapper.BuildConfiguration(_blobVersion, ref blobToSet);

            if (blobToSet.Count > 0)
            {
                PtrToMemorySafeHandle<byte[]> blobHandle = new PtrToMemorySafeHandle<byte[]>(blobToSet.ToArray());
                // The module type is derived from the blob version, so each stage targets its own
                // module type under the same ACA module GUID. The length is the list's Count cast
                // to uint.
                Detector.CALRINO_DETECTORAPI_STATUS result = m_rpcDetectorProxy.SetParameter(
                    Aca2Constants.AcaModuleGuid,
                    Aca2ConfigTypes.ConfigBlobVersionToDetectorModuleType(_blobVersion), 0,
                    (uint)blobToSet.Count, blobHandle.DangerousGetHandle());

                if (Detector.CALRINO_DETECTORAPI_STATUS.CALRINO_DETECTORAPI_DETECTION_SUCCESS != result)
                {
                    // The message carries both the stage and the returned status, for example
                    // "FIRMWARE: <status>".
                    throw new InvalidOperationException(
                        $"Could not set ACA config blob {_blobVersion}: {result}");
                }

            }
            else
            {
                AudioServiceLogger.Instance.LogInfoMessage($"Omitting configuration for {_blobVersion}.");
            }
        }
    }
}
