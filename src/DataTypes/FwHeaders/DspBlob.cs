/*
 * Stores a header and a body, and computes Blob once in the constructor as header bytes followed
 * by body bytes.
 */
using System.Linq;

namespace MiteRia.DataTypes.FwHeaders
{
    public class DspBlob : IDspBlob
    {
        #region Properties

        public ICfgBlobHeader Header { get; private set; }
        public byte[] Body { get; private set; }
        public byte[] Blob { get; private set; }

        #endregion

        public DspBlob(ICfgBlobHeader _header, byte[] _blobData)
        {
            Header = _header;
            Body = _blobData;
            // For example, a 24-byte single-model header plus a 100-byte body gives a 124-byte
            // Blob.
            Blob = Header.GetData().Concat(_blobData).ToArray();
        }

        public override string ToString()
        {
            return Header.ToString();
        }
    }
}
