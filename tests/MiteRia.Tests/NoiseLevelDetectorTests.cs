using System;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Core;
using MiteRia.Core.Builders;
using MiteRia.NoiseLevelDetector.Feature;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>
    /// Noise level detection through the feature BuildFeatures creates, called the way the RPC
    /// server calls it; levels and thresholds in mBA.
    /// </summary>
    [Collection("Service")]
    public class NoiseLevelDetectorTests
    {
        public NoiseLevelDetectorTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public async Task ClientsRegisterThresholdsGetTheCrossingAndCancelOrDisconnectEndsTheirWait()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.Contains(core.Features, feature => feature is NLDFeature);
                AwaitProductionProxy();
                Assert.StartsWith("OK", TestEnvironment.Call("nld_level 40", true));

                Assert.Equal("OK 0 2 0 0", TestEnvironment.Call("RegisterNLDThresholds 1 6000:500 7000:500"));
                // 6200±300 overlaps 6000±500 (collision), 7000:500 is client 1's own (already registered).
                Assert.Equal("OK 0 2 7 3", TestEnvironment.Call("RegisterNLDThresholds 1 6200:300 7000:500"));
                Assert.Equal("OK 0 2 6000:500 7000:500", TestEnvironment.Call("GetRegisteredNLDThresholds"));
                Assert.Equal("OK 0", TestEnvironment.Call("RegisterForPeriodicReports 1"));

                Assert.StartsWith("OK 6600 mBA, crossed 6000 rising, reported", TestEnvironment.Call("nld_level 66", true));
                Assert.Equal("OK 0 6600 6000:0 3", await Within(Task.Run(() => TestEnvironment.Call("GetNLDNotificationAsync 1"))));

                // Client 2 shares 7000:500: nothing changes on the module, so it is given the last
                // level as its initial report; 62 dB crosses nothing of its own, so its next wait
                // stays pending until another connection cancels it.
                Assert.Equal("OK 0 1 0", TestEnvironment.Call("RegisterNLDThresholds 2 7000:500"));
                Assert.Equal("OK 0 6600 6000:0 4", await Within(Task.Run(() => TestEnvironment.Call("GetNLDNotificationAsync 2"))));
                Task<string> pending = Task.Run(() => TestEnvironment.Call("GetNLDNotificationAsync 2"));
                TestEnvironment.Call("nld_level 62", true);
                Assert.NotSame(pending, await Task.WhenAny(pending, Task.Delay(500)));
                Assert.Equal("OK 0", TestEnvironment.Call("CancelGetNLDNotificationAsync 2"));
                Assert.Equal("OK 5 0 0:0 0", await Within(pending));
                Assert.Equal("OK 1", TestEnvironment.Call("CancelGetNLDNotificationAsync 9"));

                Assert.Equal("OK 0 2 0 4", TestEnvironment.Call("UnregisterNLDThresholds 1 6000:500 6500:100"));
                Assert.Equal("OK 0", TestEnvironment.Call("UnregisterPeriodicReports 1"));
                Assert.Equal("OK 0", TestEnvironment.Call("DisconnectNLDClient 1"));
                Assert.Equal("OK 3", TestEnvironment.Call("DisconnectNLDClient 1"));
                Assert.Equal("OK 0 1 7000:500", TestEnvironment.Call("GetRegisteredNLDThresholds"));

                // Disconnecting ends the client's pending wait and withdraws its thresholds.
                pending = Task.Run(() => TestEnvironment.Call("GetNLDNotificationAsync 2"));
                Assert.NotSame(pending, await Task.WhenAny(pending, Task.Delay(300)));
                Assert.Equal("OK 0", TestEnvironment.Call("DisconnectNLDClient 2"));
                Assert.Equal("OK 5 0 0:0 0", await Within(pending));
                Assert.Equal("OK 0 0", TestEnvironment.Call("GetRegisteredNLDThresholds"));

                // Thresholds another client already registered take no room in the merged list:
                // with eight registered, a request naming two of them and one new one still fits.
                Assert.Equal("OK 0 8 0 0 0 0 0 0 0 0", TestEnvironment.Call("RegisterNLDThresholds 3 1000:100 2000:100 3000:100 4000:100 5000:100 6000:100 7000:100 8000:100"));
                Assert.Equal("OK 0 3 0 0 0", TestEnvironment.Call("RegisterNLDThresholds 4 1000:100 2000:100 9000:100"));
                Assert.Equal("OK 0", TestEnvironment.Call("DisconnectNLDClient 3"));
                Assert.Equal("OK 0", TestEnvironment.Call("DisconnectNLDClient 4"));
            }
            finally
            {
                core.Dispose();
            }
        }

        private static async Task<string> Within(Task<string> _call)
        {
            Assert.Same(_call, await Task.WhenAny(_call, Task.Delay(10000)));
            return await _call;
        }

        /// <summary>
        /// The feature looks for its endpoint in the background; until then the dummy proxy answers.
        /// </summary>
        private static void AwaitProductionProxy()
        {
            for (int i = 0; i < 100 && TestEnvironment.Call("NLDGetApiVersion") != "OK 0 1 1"; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("OK 0 1 1", TestEnvironment.Call("NLDGetApiVersion"));
        }
    }
}
