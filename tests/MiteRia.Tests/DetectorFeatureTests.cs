/*
 * Starts the service core, waits for the detector feature to initialize, then drives the detector
 * API through text commands. It instantiates a detector for an app, registers for notifications,
 * plays generated audio and reads the level notification. It then cancels a pending wait, sets and
 * reads a parameter, and tears the detector down. Repeated instantiate or deinstantiate calls
 * answer with non-zero statuses.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Core;
using MiteRia.Core.Builders;
using MiteRia.Detector.Feature;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class DetectorFeatureTests
    {
        private const string App = "11111111-2222-3333-4444-555555555555";
        private const string Detector = "5b1c4c2e-8d2a-4f3e-9a61-3c0de7e0a001";

        public DetectorFeatureTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void DetectorReportsTheLevelOfTheGivenAudio()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                // Single() fails the test unless the core built exactly one detector feature.
                var feature = core.Features.OfType<DetectorFeature>().Single();
                Assert.True(SpinWait.SpinUntil(() => feature.IsInitialized, 10000));

                Assert.Equal("OK 0 1 0", TestEnvironment.Call("DetGetApiVersion"));
                Assert.Equal("OK 0 2 " + Detector + " 8c2f6a40-3b1d-4e57-9a0c-6d4b2e1f7a02", TestEnvironment.Call("DetGetSupportedDetectors"));
                Assert.Equal("OK 0", TestEnvironment.Call($"DetInstantiateDetector {App} {Detector}"));
                Assert.Equal("OK 6", TestEnvironment.Call($"DetInstantiateDetector {App} {Detector}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"DetRegisterForDetectorNotifications {App} {Detector}"));

                // A quarter second of a -6.02 dBFS square wave after silence: the level detector reports the
                // whole dBFS it reaches, -7.
                string wav = Path.Combine(Environment.CurrentDirectory, "square.wav");
                // The samples are 4000 zeros, then 4000 samples of a square wave with a period of
                // 40 at plus and minus 16384, half of full scale.
                TestEnvironment.WriteWave(wav, Enumerable.Repeat((short)0, 4000).Concat(Enumerable.Range(0, 4000).Select(i => (short)(i % 40 < 20 ? 16384 : -16384))));
                Assert.StartsWith("OK", TestEnvironment.Call("capture_play " + wav, true));
                // The value arrives as four little-endian bytes: f9ffffff is the 32-bit integer
                // -7.
                Assert.Equal($"OK 0 {Detector} 2 4 f9ffffff", TestEnvironment.Call($"DetGetNotificationDataAsync {App}"));

                var wait = Task.Run(() => TestEnvironment.Call($"DetGetNotificationDataAsync {App}"));
                // No second notification arrives within 300 ms, and the cancel completes the
                // pending call with status -2.
                Assert.False(wait.Wait(300));
                Assert.Equal("OK 0", TestEnvironment.Call($"DetCancelGetNotificationDataAsync {App}"));
                Assert.True(wait.Wait(5000));
                Assert.StartsWith("OK -2 ", wait.Result);

                // f6ffffff is -10 in the same little-endian form, and the get returns it with its
                // length of 4.
                Assert.Equal("OK 0", TestEnvironment.Call($"DetSetParameter {Detector} 0 1 f6ffffff"));
                Assert.Equal("OK 0 4 f6ffffff", TestEnvironment.Call($"DetGetParameter {Detector} 0 1"));
                // Passing the app id where a detector id is expected fails with status 4 and no
                // data.
                Assert.Equal("OK 4 0 ", TestEnvironment.Call($"DetGetParameter {App} 0 1"));

                Assert.Equal("OK 0", TestEnvironment.Call($"DetUnregisterForDetectorNotifications {App} {Detector}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"DetDeinstantiateDetector {App} {Detector}"));
                Assert.Equal("OK 7", TestEnvironment.Call($"DetDeinstantiateDetector {App} {Detector}"));
            }
            finally
            {
                core.Dispose();
            }
        }
    }
}
