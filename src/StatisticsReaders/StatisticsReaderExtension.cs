namespace MiteRia.StatisticsReaders
{
    /// <summary>
    /// Extension helpers shared by every statistics reader.
    /// </summary>
    public static class StatisticsReaderExtension
    {
        /// <summary>
        /// Reading starts only when the reader supports this device and speech mode.
        /// </summary>
        public static void StartIfSupported(this IStatisticsReader _this, DataTypes.KsStatus _deviceConfiguration, DataTypes.eIntcSpeechMode _mode)
        {
            if (_this.IsSupported(_deviceConfiguration, _mode))
            {
                _this.StartReading();
            }
        }
    }
}
