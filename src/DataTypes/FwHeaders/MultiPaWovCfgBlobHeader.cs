/*
 * Serializes a multi-model config header as signature, blob size, model count and then one record
 * per model, in that order. Every value is converted with BitConverter, so the byte order follows
 * the host machine.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace MiteRia.DataTypes.FwHeaders
{
    public class MultiPaWovCfgBlobHeader : ICfgBlobHeader
    {
        #region Fields
        public const uint Signature = 0xAA550002;
        #endregion 

        #region Properties

      
        /// <summary>
        /// Size of config blob
        /// </summary>
        public UInt32 ConfigBlobSize { get; set; }

        /// <summary>
        /// Written exactly as set, and GetData does not check it against ModelsConfigs.Count.
        /// </summary>
        public UInt32 ModelsCount { get; set; }

        public List<IntelWovModelCfg> ModelsConfigs { get; set; }

        #endregion

        /// <summary>
        /// Each model record is 12 bytes (three uints), so two models give 12 + 2×12 = 36 bytes.
        /// </summary>
        public List<byte> GetData()
        {
            List<byte> toReturn = new List<byte>();
            toReturn.AddRange(BitConverter.GetBytes(Signature));
            toReturn.AddRange(BitConverter.GetBytes(ConfigBlobSize));
            toReturn.AddRange(BitConverter.GetBytes(ModelsCount));
            // Throws if ModelsConfigs is null, and an empty list writes only the 12 fixed bytes.
            for (int i = 0; i < ModelsConfigs.Count; i++)
            {
                toReturn.AddRange(ModelsConfigs[i].ToByteArray());
            }
            return toReturn;
        }

        public override string ToString()
        {
            var toReturn = new StringBuilder("MultiPaWovCfgBlobHeader:\n");
            toReturn.AppendLine($"\tSignature: 0x{Signature:X}");
            toReturn.AppendLine($"\tConfigBlobSize: {ConfigBlobSize}");
            toReturn.Append($"\tModelsCount: {ModelsCount}");
            // Models are numbered from 0 in list order, and each number is printed before that
            // model's block.
            int i = 0;
            foreach (var cfg in ModelsConfigs)
            {
                toReturn.AppendLine();
                toReturn.AppendLine($"\t--- {i++} ---");
                toReturn.Append(cfg.ToString());   
            }

            return toReturn.ToString();
        }
    }
}
