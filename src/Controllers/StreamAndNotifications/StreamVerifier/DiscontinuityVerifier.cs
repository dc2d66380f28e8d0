/*
 * Judges each captured packet by how often it carries the data-discontinuity flag. A non-empty
 * flagged packet raises a counter, a non-empty unflagged one lowers it by one down to zero, and
 * empty packets leave it alone. Verification fails once the counter passes the allowed maximum:
 * with a maximum of 2, flagged, clean, flagged, flagged gives counts 1, 0, 1, 2 and passes.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;

namespace MiteRia.Controllers.StreamAndNotifications.StreamVerifier
{
    public class DiscontinuityVerifier : IStreamVerifier
    {
        private uint m_maxDiscontinuedChunks;
        private uint m_counter;

        public DiscontinuityVerifier(uint _maxDiscontinuedChunks)
        {
            m_maxDiscontinuedChunks = _maxDiscontinuedChunks;
            m_counter = 0;
        }

        public bool Verify(IntPtr _buffer, uint _numFramesToRead, uint _flags, ulong _devicePosition, ulong _qpcPosition)
        {
            AudioServiceLogger.Instance.LogVerboseMessage($"Buffer packet to be verified, 0x{_buffer}," +
                $" frames: {_numFramesToRead}," +
                $" flags: {_flags}," +
                $" device position: {_devicePosition}," +
                $" qpc: {_qpcPosition}.");
            var result = true;

            if (_numFramesToRead > 0)
            {
                if (((AudioClientTypes.AUDCLNT_BUFFERFLAGS)_flags).HasFlag(AudioClientTypes.AUDCLNT_BUFFERFLAGS.AUDCLNT_BUFFERFLAGS_DATA_DISCONTINUITY))
                {
                    // With a maximum of 0 the first flagged packet already fails. The counter
                    // keeps growing on later flagged packets, so each one fails until clean
                    // packets bring it back down.
                    if (++m_counter > m_maxDiscontinuedChunks)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage($"Max discontinuity({m_maxDiscontinuedChunks}) count exceeded.");
                        result = false;
                    }
                    else
                    {
                        AudioServiceLogger.Instance.LogWarningMessage($"Discontinuity detected, count: {m_counter}, max threshold: {m_maxDiscontinuedChunks}.");
                    }
                }
                else if (m_counter > 0)
                {
                    m_counter--;
                }
            }

            return result;
        }
    }
}
