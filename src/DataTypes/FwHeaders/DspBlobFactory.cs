using System;
using System.Collections.Generic;

namespace MiteRia.DataTypes.FwHeaders
{
    /// <summary>
    /// Picks the header layout from the model count so callers never choose single versus multi
    /// format themselves.
    /// </summary>
    public static class DspBlobFactory
    {
        /// <summary>
        /// Fabric method for DSPBlob class
        /// </summary>
        /// <param name="_blobData"> Config blob data</param>
        /// <param name="_models"> Model configurations used to fill header </param>
        /// <returns>New DSPBlob object</returns>
        public static IDspBlob CreateDspBlob(byte[] _blobData, List<IntelWovModelCfg> _models)
        {
            // The header records the body length only, not header plus body; a null _blobData
            // throws here before any header is built.
            return new DspBlob(CreateHeader((uint) _blobData.Length, _models), _blobData);
        }

        /// <summary>
        /// Header Fabric method
        /// </summary>
        /// <param name="_cfgBlobSize">Size of config blob</param>
        /// <param name="_models">Model configurations</param>
        /// <returns>New single or multi model header object</returns>
        /// <exception cref="ArgumentException">In case when provided wrong models count</exception>
        private static ICfgBlobHeader CreateHeader(uint _cfgBlobSize, List<IntelWovModelCfg> _models)
        {
            ICfgBlobHeader cfgBlobHeader;
            // An empty or null list has no model to take sensitivity from, so it is rejected
            // rather than producing a header.
            if (_models == null || _models.Count == 0)
            {
                throw new ArgumentException("Provided wrong models count (null or 0).");
            }
            // Two or more models use the multi layout, which serialises every model's config;
            // exactly one uses the single layout.
            if (_models.Count > 1)
            {
                cfgBlobHeader = new MultiPaWovCfgBlobHeader
                {
                    ConfigBlobSize = _cfgBlobSize,
                    ModelsCount = (uint) _models.Count,
                    ModelsConfigs = _models
                };
            }
            else
            {
                // The single layout carries only the first model's fixed-point sensitivity; its id
                // and out pin are not serialised.
                cfgBlobHeader = new SinglePaWovCfgBlobHeader
                {
                    DataBlobSize = _cfgBlobSize,
                    KpdSensitivity = _models[0].KpdSensitivity,
                    Model = _models[0]
                };
            }
            return cfgBlobHeader;
        }
    }
}
