using System.Collections.Generic;

namespace MiteRia.DataTypes.FwHeaders
{
    /// <summary>
    /// Header put in front of a WoV configuration blob for the DSP firmware.
    /// </summary>
    public interface ICfgBlobHeader
    {
        List<byte> GetData();
    }

    /// <summary>
    /// A WoV configuration for the DSP firmware: header, body and both joined.
    /// </summary>
    public interface IDspBlob
    {
        ICfgBlobHeader Header { get; }
        byte[] Body { get; }
        byte[] Blob { get; }
    }
}
