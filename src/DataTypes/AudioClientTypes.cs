/*
 * Groups the buffer-flag and share-mode enumerations as nested types of one class.
 */
namespace MiteRia.DataTypes
{
    public class AudioClientTypes
    {
        /// <summary>
        /// Each member is a separate bit, so flags can be combined with bitwise OR; no member
        /// stands for zero.
        /// </summary>
        public enum AUDCLNT_BUFFERFLAGS : uint
        {
            AUDCLNT_BUFFERFLAGS_DATA_DISCONTINUITY = 0x1,
            AUDCLNT_BUFFERFLAGS_SILENT = 0x2,
            AUDCLNT_BUFFERFLAGS_TIMESTAMP_ERROR = 0x4
        };

        /// <summary>
        /// The members take implicit values, shared as 0 and exclusive as 1.
        /// </summary>
        public enum AUDCLNT_SHAREMODE : uint
        {
            AUDCLNT_SHAREMODE_SHARED,
            AUDCLNT_SHAREMODE_EXCLUSIVE
        };
    }
}
