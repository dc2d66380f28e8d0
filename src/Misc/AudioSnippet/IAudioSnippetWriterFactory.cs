/*
 * Creates audio snippet writers, each from a file name suffix.
 */
namespace MiteRia.Misc.AudioSnippet
{
    public interface IAudioSnippetWriterFactory
    {
        IAudioSnippetWriter Create(string _fileNameSuffix);
    }
}
