namespace MiteRia.DataTypes
{
    /// <summary>
    /// What a WoV stream is created with: the endpoint's state and format, and the speech mode.
    /// </summary>
    public struct StreamConfiguration
    {
        public KsStatus StreamInfo { get; set; }

        public eIntcSpeechMode SpeechMode { get; set; }

        public override string ToString()
        {
            return $"\tSpeech mode: {SpeechMode}\n\tChannels: {StreamInfo?.ChannelsCount}\n\tReference channels: {StreamInfo?.RefChannelsCount}\n" +
                   $"\tBit depth: {StreamInfo?.BitDepth}\n\tContainer size: {StreamInfo?.ContainerSize}";
        }
    }
}
