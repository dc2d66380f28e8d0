/*
 * Serializes a single-model config header as six 32-bit values with a fixed signature and a fixed
 * speaker-verification sensitivity. Model is kept only for ToString and is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MiteRia.MultiPa;

namespace MiteRia.DataTypes.FwHeaders
{
    public class SinglePaWovCfgBlobHeader : ICfgBlobHeader
    {
        #region Properties

        /// <summary>
        /// Signature for this struct
        /// </summary>
        public uint Signature { get; } = 0xAA550001;

        /// <summary>
        /// Sensitivity for key phrase detection (Kpd) model
        /// </summary>
        public uint KpdSensitivity { get; set; }

        /// <summary>
        /// Sensitivity for speaker verification model. If this value is changed
        /// then speaker verification will not work.
        /// </summary>
        public uint SvSensitivity { get; } = 0x7FFFFFFF;

        /// <summary>
        /// Reserved and ReservedObjSize are get-only and have no initializer, so both are always
        /// written as 0.
        /// </summary>
        public uint Reserved { get; }

        public uint ReservedObjSize { get; }

        /// <summary>
        /// Size of config blob
        /// </summary>
        public uint DataBlobSize { get; set; }
        /// <summary>
        /// Not part of GetData, and ToString uses it only for the path and the float sensitivity.
        /// </summary>
        public IntelWovModelCfg Model { get; set; }


        #endregion

        /// <summary>
        /// The result is always 24 bytes in this order: Signature, KpdSensitivity, SvSensitivity,
        /// Reserved, ReservedObjSize, DataBlobSize.
        /// </summary>
        public List<byte> GetData()
        {
            var toReturn = new List<byte>();
            toReturn.AddRange(BitConverter.GetBytes(Signature));
            toReturn.AddRange(BitConverter.GetBytes(KpdSensitivity));
            toReturn.AddRange(BitConverter.GetBytes(SvSensitivity));
            toReturn.AddRange(BitConverter.GetBytes(Reserved));
            toReturn.AddRange(BitConverter.GetBytes(ReservedObjSize));
            toReturn.AddRange(BitConverter.GetBytes(DataBlobSize));
            return toReturn;
        }

        public override string ToString()
        {
            var toReturn = new StringBuilder("SinglePaWovCfgBlobHeader:\n");
            // A null Model prints an empty path, and the float sensitivity in parentheses is empty
            // too.
            toReturn.AppendLine("\tModelPath: " + (Model != null ? Model.ModelFilePath : string.Empty));
            toReturn.AppendLine($"\tSignature: 0x{Signature:X}");
            toReturn.AppendLine($"\tKpdSensitivity: {KpdSensitivity} ({Model?.KpdSensitivityFloat})");
            toReturn.AppendLine($"\tSvSensitivity: {SvSensitivity}");
            toReturn.AppendLine($"\tReserved: {Reserved}");
            toReturn.AppendLine($"\tReservedObjSize: {ReservedObjSize}");
            toReturn.Append($"\tDataBlobSize: {DataBlobSize}");
            return toReturn.ToString();
        }
    }
}
