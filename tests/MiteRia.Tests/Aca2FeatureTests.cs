/*
 * Starts the service core with the legacy builder and drives its ACA2 interface through text
 * commands. It checks the version, the capabilities and the detector-name map, then plays a
 * generated wave file and reads the notifications that client 7 gets for the scene and sound it
 * subscribed to. Each reply begins with OK followed by its fields, and the core is disposed
 * however the test ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MiteRia.Core;
using MiteRia.Core.Builders;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class Aca2FeatureTests
    {
        private const string Other = "0f1e2d3c-4b5a-4968-8776-a5b4c3d2e1f0";
        private const string Noisy = "6a1f0c2e-7b3d-4e59-8a61-2c4d5e6f7081";
        private const string LoudSound = "9b2e1d3c-8a4f-4b60-9c72-3d5e6f708192";
        private const string Shout = "ab3f2e4d-9b50-4c71-8d83-4e6f708192a3";

        public Aca2FeatureTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void ClientGetsTheScenesAndEventsOfTheGivenAudio()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                // The version is polled for up to ten seconds because the interface answers only
                // once the feature is up.
                Assert.True(SpinWait.SpinUntil(() => TestEnvironment.Call("GetAca2ApiVersion") == "OK 0 1 0", 10000));
                Assert.Equal($"OK 0 2 {Other} {Noisy} 2 {LoudSound} {Shout}", TestEnvironment.Call("GetAca2Capabilities"));
                Assert.Equal($"OK 0 2 {Other}=Other {Noisy}=Noisy 2 {LoudSound}=LoudSound {Shout}=Shout", TestEnvironment.Call("GetAca2DetectorToNameMap"));

                Assert.Equal("OK 0", TestEnvironment.Call($"StartAca2SoundDetect 7 {Noisy} {LoudSound}"));
                // One second of a -6.02 dBFS square wave between silences: the loud sound begins,
                // then the scene changes to noisy; both at the level reached, -7 dBFS (score 93).
                string wav = Path.Combine(Environment.CurrentDirectory, "scene.wav");
                // The samples are 8000 zeros, then 16000 samples of a square wave with a period of
                // 40 (20 at +16384, 20 at -16384), then 16000 zeros. A level of 16384 is half of
                // 32768 full scale, which is -6.02 dBFS.
                TestEnvironment.WriteWave(wav, Enumerable.Repeat((short)0, 8000).Concat(Enumerable.Range(0, 16000).Select(i => (short)(i % 40 < 20 ? 16384 : -16384)))
                    .Concat(Enumerable.Repeat((short)0, 16000)));
                Assert.StartsWith("OK", TestEnvironment.Call("capture_play " + wav, true));
                Assert.EndsWith($" {LoudSound}:1:93", TestEnvironment.Call("GetAca2NotificationAsync 7"));
                Assert.EndsWith($" {Noisy}:6:93", TestEnvironment.Call("GetAca2NotificationAsync 7"));

                // The loud sound's end and the scene going back to other are not this client's.
                var wait = Task.Run(() => TestEnvironment.Call("GetAca2NotificationAsync 7"));
                // Two seconds without a reply show that the request stays pending; the cancel must
                // then release it within five seconds.
                Assert.False(wait.Wait(2000));
                Assert.Equal("OK 0", TestEnvironment.Call("CancelAca2NotificationAsync 7"));
                Assert.True(wait.Wait(5000));
                Assert.Equal("OK 5 0 0 0 0", wait.Result);

                Assert.Equal("OK 0", TestEnvironment.Call("StopAca2SoundDetect 7"));
                // Client 8 never started detection, so stopping it gives status 1 instead of 0.
                Assert.Equal("OK 1", TestEnvironment.Call("StopAca2SoundDetect 8"));
                Assert.Equal("OK 0", TestEnvironment.Call("DisconnectAca2Client 7"));
            }
            finally
            {
                core.Dispose();
            }
        }
    }
}
