namespace MiteRia.Controllers.StreamAndNotifications.StreamVerifier
{
    using System;

    /// <summary>
    /// Checks each captured packet as it is read.
    /// </summary>
    public interface IStreamVerifier
    {
        /// <summary>
        /// Stream checking
        /// </summary>
        /// <param name="_buffer">Pointer to capture buffer</param>
        /// <param name="_numFramesToRead">The number of audio frames available for reading in the packet that was retrieved.</param>
        /// <param name="_flags">Buffer property flags. For a list of possible values, see http://msdn.microsoft.com/en-us/library/windows/desktop/dd370841(v=vs.85).aspx </param>
        /// <param name="_devicePosition">The device position for the first audio frame in the data packet.</param>
        /// <param name="_qpcPosition">The value of the performance counter at the time that the audio endpoint device recorded the device position of the first audio frame in the data packet.</param>
        /// <returns>True if the verification succeeds, else false</returns>
        bool Verify(IntPtr _buffer, uint _numFramesToRead, uint _flags, ulong _devicePosition, ulong _qpcPosition);
    }
}
