/*
 * Builds a byte blob with a two-value header (3, 0) followed by an 8x8 row-major matrix of 16-bit
 * gains, starting from an identity matrix at the neutral value 1024. Each of the first eight
 * attenuations decides whether its diagonal entry stays neutral or becomes 0. Channels without an
 * attenuation stay neutral, and off-diagonal entries are always 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiteRia.Misc
{
    public class KblMicSelBlobComposer : IMicSelBlobComposer
    {
        private const int MaxInChannels = 8;
        private const int MaxOutChannels = 8;
        private const short NeutralValue = 1024;

        public byte[] GetBlob(List<double> _attenuations)
        {
            List<short> blobBytes = new List<short>();
            blobBytes.Add((short)0x03);
            blobBytes.Add((short)0x00);

            var initializedFilter = ComposeInitialBlob();

            for (int i = 0; i < Math.Min(_attenuations.Count, MaxInChannels); i++)
            {
                // Only an exact 1.0 keeps the channel at the neutral gain; any other value mutes
                // it. The index walks the diagonal of the matrix.
                initializedFilter[i * MaxInChannels + i] = (_attenuations[i] == 1.0) ? NeutralValue : (short)0;
            }

            blobBytes.AddRange(initializedFilter);

            // Each short becomes two bytes in BitConverter's machine byte order, so the blob is (2
            // + 64) * 2 = 132 bytes. Example: [1.0, 0.5] keeps entry 0 at 1024 and sets entry 9 to
            // 0.
            return blobBytes.SelectMany(BitConverter.GetBytes).ToArray();
        }

        private List<short> ComposeInitialBlob()
        {
            var initializedFilter = new List<short>();

            for (int i = 0; i < MaxOutChannels; i++)
            {
                for (int j = 0; j < MaxInChannels; j++)
                {
                    initializedFilter.Add( (i == j) ? NeutralValue : (short)0);
                }
            }
            return initializedFilter;
        }
    }
}
