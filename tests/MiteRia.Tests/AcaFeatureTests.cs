/*
 * Drives the service's ACA proxy commands for two app ids. The steps are registering a
 * notification handle, starting detection of a sound from the module's capabilities, firing a
 * detection with aca_detect, waiting on the handle and querying the result. The first test also
 * checks the error replies for repeated, unknown or unsupported requests. The second shows that a
 * sound stays armed while any app still has it started, and is disarmed once the last one stops.
 */
using System.Threading;
using MiteRia.Core;
using MiteRia.Core.Builders;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class AcaFeatureTests
    {
        private const string App = "0a1b2c3d-0000-4000-8000-000000000001";
        private const string OtherApp = "0a1b2c3d-0000-4000-8000-000000000002";
        private const string Module = "e2a3c5d1-6f4b-4c7e-9d8a-1b2c3d4e5f60";
        private const string GlassBreak = "5d0c8a91-3e2f-4b6a-8c7d-0e1f2a3b4c01";
        private const string Doorbell = "5d0c8a91-3e2f-4b6a-8c7d-0e1f2a3b4c02";
        private const string BabyCry = "5d0c8a91-3e2f-4b6a-8c7d-0e1f2a3b4c03";

        public AcaFeatureTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void AppIsNotifiedOfTheSoundItDetects()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.True(SpinWait.SpinUntil(() => TestEnvironment.Call("AcaProxyGetAcaApiVersion") == "OK 1 1", 10000));
                Assert.Equal($"OK 0 3 {Module}/{GlassBreak}/sound/GlassBreak {Module}/{Doorbell}/event/Doorbell {Module}/{BabyCry}/context/BabyCry",
                    TestEnvironment.Call("AcaProxyAcaDetectorGetCaps"));
                Assert.Equal("OK 0", TestEnvironment.Call($"AcaProxyAcaRegisterNotificationHandle {App}"));

                string start = TestEnvironment.Call($"AcaProxyAcaStartSoundDetect {App} {Module} {GlassBreak}");
                // The third field of the reply (index 2 after splitting on spaces) is the handle
                // that the stop call later passes back.
                Assert.StartsWith("OK 0 ", start);
                Assert.EndsWith("notified", TestEnvironment.Call($"aca_detect {GlassBreak}", true));
                Assert.Equal("OK signalled", TestEnvironment.Call($"AcaWaitNotificationHandle {App} 5000"));
                // The query reply carries the detected sound's id followed by a four-byte hex
                // value.
                Assert.Equal($"OK 0 {GlassBreak} 5a000000", TestEnvironment.Call($"AcaProxyAcaContextQuery {App}"));
                Assert.Equal("OK 12", TestEnvironment.Call($"AcaProxyAcaContextQuery {App}"));   // read: no detection left

                TestEnvironment.Call($"AcaProxyAcaStopSoundDetect {App} {start.Split(' ')[2]}");
                Assert.EndsWith("not armed: nothing detected", TestEnvironment.Call($"aca_detect {GlassBreak}", true));
                Assert.Equal("OK 0", TestEnvironment.Call($"AcaProxyAcaUnregisterNotificationHandle {App}"));
                // Unregistering the same app a second time gives status 16, where the first call
                // gave 0.
                Assert.Equal("OK 16", TestEnvironment.Call($"AcaProxyAcaUnregisterNotificationHandle {App}"));

                // A sound the capabilities lack; parameters are not supported.
                Assert.Equal("OK 1 0", TestEnvironment.Call($"AcaProxyAcaStartSoundDetect {App} {Module} {App}"));
                // Both parameter calls answer with status 1.
                Assert.Equal("OK 1", TestEnvironment.Call($"AcaProxyAcaSetIpParam {App} {Module} 1 0a00"));
                Assert.Equal("OK 1 2", TestEnvironment.Call($"AcaProxyAcaGetIpParam {App} {Module} 1 2"));
            }
            finally
            {
                core.Dispose();
            }
        }

        [Fact]
        public void SoundStaysArmedUntilTheLastAppStops()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.True(SpinWait.SpinUntil(() => TestEnvironment.Call("AcaProxyGetAcaApiVersion") == "OK 1 1", 10000));
                Assert.StartsWith("OK 0 3 ", TestEnvironment.Call("AcaProxyAcaDetectorGetCaps"));
                // Only OtherApp registers a notification handle in this test, so only its handle
                // is waited on below.
                Assert.Equal("OK 0", TestEnvironment.Call($"AcaProxyAcaRegisterNotificationHandle {OtherApp}"));
                string first = TestEnvironment.Call($"AcaProxyAcaStartSoundDetect {App} {Module} {Doorbell}");
                string second = TestEnvironment.Call($"AcaProxyAcaStartSoundDetect {OtherApp} {Module} {Doorbell}");
                Assert.StartsWith("OK 0 ", first);
                Assert.StartsWith("OK 0 ", second);
                // A second start of the same sound for App, which already has it started, is
                // refused with status 9.
                Assert.Equal("OK 9 0", TestEnvironment.Call($"AcaProxyAcaStartSoundDetect {App} {Module} {Doorbell}"));

                // After App stops, the doorbell stays armed because OtherApp's start is still
                // active, so the detection reaches OtherApp.
                TestEnvironment.Call($"AcaProxyAcaStopSoundDetect {App} {first.Split(' ')[2]}");
                Assert.Contains(" detected in mode 0 ", TestEnvironment.Call($"aca_detect {Doorbell}", true));
                Assert.Equal("OK signalled", TestEnvironment.Call($"AcaWaitNotificationHandle {OtherApp} 5000"));
                Assert.Equal($"OK 0 {Doorbell} 5a000000", TestEnvironment.Call($"AcaProxyAcaContextQuery {OtherApp}"));
                // App has stopped, so its query gives status 10 instead of the detection.
                Assert.Equal("OK 10", TestEnvironment.Call($"AcaProxyAcaContextQuery {App}"));

                TestEnvironment.Call($"AcaProxyAcaStopSoundDetect {OtherApp} {second.Split(' ')[2]}");
                // Once the last app stops, the sound is disarmed and aca_detect reports that
                // nothing was detected.
                Assert.EndsWith("not armed: nothing detected", TestEnvironment.Call($"aca_detect {Doorbell}", true));
            }
            finally
            {
                core.Dispose();
            }
        }
    }
}
