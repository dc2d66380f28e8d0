/*
 * Snippet writer contract that adds a setter for a WaveFormat.
 */
using MiteRia.DataTypes;

namespace MiteRia.Misc.AudioSnippet
{
    public interface IAudioSnippetWriter : ISnippetWriter
    {
        void SetFormat(WaveFormat _format);
    }
}
