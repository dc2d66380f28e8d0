/*
 * Declares a statistics reader with start, read and stop calls, plus a support check per device
 * configuration and mode.
 */
namespace MiteRia.StatisticsReaders
{
    public interface IStatisticsReader
    {
        void StartReading();

        void ReadStatistics();

        void StopReading();

        bool IsSupported(DataTypes.KsStatus _deviceConfiguration, DataTypes.eIntcSpeechMode _mode);
    }
}
