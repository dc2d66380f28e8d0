using System.Collections.Generic;

namespace MiteRia.Misc.AudioSnippet
{
    /// <summary>
    /// Writes pieces of data into a snippet file for later inspection.
    /// </summary>
    public interface ISnippetWriter
    {
        void Write(IEnumerable<byte> _data);
    }
}
