/*
 * Builds the header of a multi PA config blob and turns its fields and each model config either
 * into a byte list or into a readable text dump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MiteRia.DataTypes.FwHeaders
{
    public class MultiPaCfgBlobHeader : ICfgBlobHeader
    {
        /// <summary>
        /// Multi PA module signature
        /// </summary>
        public const uint Signature = 0xAA550002;
        public uint ConfigBlobSize { get; set; }
        public uint ModelsCount { get; set; }
        public IntelWovModelCfg[] ModelsConfigs { get; set; }

        /// <summary>
        /// Writes a 12-byte prefix of three 4-byte values in BitConverter's platform byte order,
        /// then the bytes of each model in array order. ModelsCount is written as stored, while the
        /// loop follows the array length.
        /// </summary>
        public List<byte> GetData()
        {
            List<byte> data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(Signature));
            data.AddRange(BitConverter.GetBytes(ConfigBlobSize));
            data.AddRange(BitConverter.GetBytes(ModelsCount));

            for (int i = 0; i < ModelsConfigs.Length; ++i)
            {
                data.AddRange(ModelsConfigs[i].ToByteArray());
            }
            return data;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder("MultiPaCfgBlobHeader:\n");
            sb.AppendLine(string.Format("\tSignature: 0x{0:X}", Signature));
            sb.AppendLine(string.Format("\tConfigBlobSize: {0}", ConfigBlobSize));
            // Uses Append rather than AppendLine, so each model block starts on its own line break
            // and the finished text ends with no trailing newline.
            sb.Append(string.Format("\tModelsCount: {0}", ModelsCount));
            int i = 0;
            foreach (var m in ModelsConfigs)
            {
                sb.AppendLine();
                sb.AppendLine(string.Format("\t--- {0} ---", i++));
                sb.Append(m.ToString());
            }
            return sb.ToString();
        }
    }
}
