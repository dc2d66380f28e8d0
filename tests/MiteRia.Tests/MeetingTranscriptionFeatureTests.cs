using System.Linq;
using System.Threading.Tasks;
using MiteRia.Core;
using MiteRia.Core.Builders;
using MiteRia.MeetingTranscription.Feature;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>
    /// Tests in the Service collection run one after another, which they need because they all use
    /// the same fixed ports.
    /// </summary>
    [Collection("Service")]
    public class MeetingTranscriptionFeatureTests
    {
        public MeetingTranscriptionFeatureTests()
        {
            TestEnvironment.Ensure();
        }

        private static string Pcm(int _samples, short _amplitude)
        {
            // Each sample is amplitude times sin(i/5). It is cast through short to ushort to keep
            // its two's-complement bits and printed as four hex digits, high byte first. The byte
            // pairs are then swapped into little-endian order, so 0x1234 becomes "3412".
            return string.Concat(Enumerable.Range(0, _samples).Select(i => ((ushort)(short)(_amplitude * System.Math.Sin(i / 5.0))).ToString("x4"))
                .Select(h => h.Substring(2) + h.Substring(0, 2)));
        }

        [Fact]
        public async Task FedAudioComesBackAsTranscriptionsAndACancelEndsAPendingWait()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.Equal("OK 0 1 0", TestEnvironment.Call("MtGetApiVersion"));
                Assert.Equal("OK 1", TestEnvironment.Call("MtFeed " + Pcm(160, 1000)));
                Assert.Equal("OK 0", TestEnvironment.Call("MtInitialize 1 16000 16"));
                Assert.Equal("OK 0", TestEnvironment.Call("MtFeed " + Pcm(1600, 3000)));
                Assert.Equal("OK 0", TestEnvironment.Call("MtFeed " + Pcm(3200, 20000)));

                // Both reports queued before the first wait come out, one per wait.
                Assert.Equal("OK 0 0 7c9e6679-7425-40de-944b-e07fc1f90ae7 0 10 0 1600 samples, 100 ms, peak 0.09",
                    TestEnvironment.Call("MtGetTranscriptionDataAsync"));
                // The first report's peak of 0.09 is 3000/32768 rounded, and its 1600 samples at
                // 16000 per second give 100 ms. The 160 samples fed before MtInitialize are not
                // counted.
                Task<string> wait = Task.Run(() => TestEnvironment.Call("MtGetTranscriptionDataAsync"));
                Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));
                Assert.StartsWith("OK 0 0 7c9e6679-7425-40de-944b-e07fc1f90ae7 10 30 0 3200 samples, 200 ms", await wait);

                wait = Task.Run(() => TestEnvironment.Call("MtGetTranscriptionDataAsync"));
                // With nothing queued, the third wait must still be pending after 500 ms, and the
                // cancel then completes it with status 1.
                Assert.NotSame(wait, await Task.WhenAny(wait, Task.Delay(500)));
                Assert.Equal("OK 0", TestEnvironment.Call("MtCancelGetTranscriptionDataAsync"));
                Assert.Same(wait, await Task.WhenAny(wait, Task.Delay(5000)));
                Assert.StartsWith("OK 1 ", await wait);
            }
            finally
            {
                core.Dispose();
            }
        }

        private class FailingBuilder : IMeetingTranscriptionFeatureBuilder
        {
            public bool Build(IMeetingTranscriptionFeature _mtFeature)
            {
                return false;
            }
        }

        [Fact]
        public void AFeatureWhoseBuildFailedServesTheDummyAndDisposes()
        {
            var feature = new MeetingTranscriptionFeature(new FailingBuilder());
            feature.Initialize();
            uint major = 1, minor = 1;
            Assert.Equal(MeetingTranscription.CALRINO_MTAPI_STATUS.CALRINO_MTAPI_STATUS_GENERIC_FAILURE, feature.RpcProxy.GetApiVersion(ref major, ref minor));
            feature.Dispose();
        }
    }
}
