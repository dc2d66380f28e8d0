/*
 * Starts the full service core and checks how it reacts to host events. The first test sends
 * monitor off and on, a suspend power event and a session logoff; the second removes the capture
 * endpoint and adds it back. Effects are checked through the WOV feature's session manager, the
 * service log in mutable storage and the NLD version reply. Sessions are added straight to the
 * session manager, so two assistants can belong to different session ids.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CalrinoAudioTypes;
using MiteRia.Controllers;
using MiteRia.Controllers.PreProcessingControl;
using MiteRia.Core;
using MiteRia.Core.Builders;
using MiteRia.DataTypes;
using MiteRia.Feature.Wov;
using MiteRia.MultiPa;
using MiteRia.MultiPa.WovSessions;
using Xunit;

namespace MiteRia.Tests
{
    /// <summary>
    /// Host events and endpoint changes through the core and the features the start builds.
    /// </summary>
    [Collection("Service")]
    public class HostEventsTests
    {
        private const string Assistant = "6f1d2a3b-2222-4222-8333-944455556666";
        private const string OtherUsersAssistant = "6f1d2a3b-3333-4222-8333-944455556666";

        public HostEventsTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void MonitorOffOnMigratesAndRevertsAndLogoffRemovesOnlyThatUsersStreams()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                var wov = core.Features.OfType<WovFeature>().Single();
                Assert.Equal("OK 0", TestEnvironment.Call($"AssistantSubscribe {Assistant} Echo 0x409"));
                Assert.Equal("OK 0", TestEnvironment.Call($"RegisterPdt {Assistant}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"AssistantSubscribe {OtherUsersAssistant} Echo 0x409"));
                Assert.Equal("OK 0", TestEnvironment.Call($"RegisterPdt {OtherUsersAssistant}"));
                // The echo session uses this process and its session id, while the other uses that
                // id plus one, so logging off sid removes only echo's session.
                int sid = Process.GetCurrentProcess().SessionId;
                var echo = new PersonalAssistant(new Guid(Assistant), "Echo");
                var other = new PersonalAssistant(new Guid(OtherUsersAssistant), "Echo");
                AddSession(wov, echo, (uint)Process.GetCurrentProcess().Id, sid);
                AddSession(wov, other, 1, sid + 1);

                // Turning the monitor off and on produces the migrate and revert log lines checked
                // below.
                core.HandleMonitorPowerEvent(MonitorPowerState.Off);
                core.HandleMonitorPowerEvent(MonitorPowerState.On);
                // HandlePowerEvent must answer true for a suspend.
                Assert.True(core.HandlePowerEvent(System.ServiceProcess.PowerBroadcastStatus.Suspend));
                core.HandleSessionLogoff((uint)sid);

                // After the logoff of sid, echo's session is gone and the other user's session
                // remains.
                Assert.Null(wov.WovSessionManager.GetWovSession(echo, false));
                Assert.NotNull(wov.WovSessionManager.GetWovSession(other, false));
                string log = File.ReadAllText(core.StorageController.MutableStorage.GetFileFullPath("MiteRia.log"));
                Assert.Contains("Migrating HPAL stream to LPAL.", log);
                Assert.Contains("Reverting HPAL to LPAL migration.", log);
                // The log also records the unsubscription of HwkwsAssistant's guid.
                Assert.Contains($"AssistantUnsubscribe: \n\tGuid: {PersonalAssistant.HwkwsAssistant.Id}", log);
                // Both assistants are unsubscribed again; the replies are not checked.
                TestEnvironment.Call($"AssistantUnsubscribe {Assistant}");
                TestEnvironment.Call($"AssistantUnsubscribe {OtherUsersAssistant}");
            }
            finally
            {
                core.Dispose();
            }
        }

        [Fact]
        public void RemovedArrayMovesFeaturesToDummyProxiesAndWovToMigrationAndBack()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                string log = core.StorageController.MutableStorage.GetFileFullPath("MiteRia.log");
                Assert.True(Within(() => TestEnvironment.Call("NLDGetApiVersion") == "OK 0 1 1"));
                // endpoint_remove must reply ending in state 4, and the NLD version reply is then
                // polled until it changes.
                Assert.EndsWith("state 4", TestEnvironment.Call("endpoint_remove", true));
                Assert.True(Within(() => TestEnvironment.Call("NLDGetApiVersion") == "OK 1 0 0"));
                Assert.Contains("Endpoint migration state: Initial -> StreamSuspended.", File.ReadAllText(log));

                // Adding the endpoint back must restore the version reply, reconfigure WOV and
                // return the migration state to Initial.
                Assert.EndsWith("state 1", TestEnvironment.Call("endpoint_add", true));
                Assert.True(Within(() => TestEnvironment.Call("NLDGetApiVersion") == "OK 0 1 1"));
                Assert.True(Within(() => File.ReadAllText(log).Contains("Device event detected, configuring the WOV feature...")));
                Assert.Contains("Endpoint migration state: StreamResumed -> Initial.", File.ReadAllText(log));
            }
            finally
            {
                core.Dispose();
            }
        }

        /// <summary>
        /// Checks the condition up to 100 times, 100 ms apart (about ten seconds), then returns its
        /// final value, so a condition that turns true on the last check still passes.
        /// </summary>
        private static bool Within(Func<bool> _condition)
        {
            for (int i = 0; i < 100 && !_condition(); i++)
            {
                Thread.Sleep(100);
            }
            return _condition();
        }

        /// <summary>
        /// An open stream of the assistant, set up as the client proxy sets up its session.
        /// </summary>
        private static void AddSession(WovFeature _wov, PersonalAssistant _assistant, uint _pid, int _sessionId)
        {
            // The streaming manager comes from the factory over Control.Instance, with "pp" and
            // "raw" passed as given.
            var manager = new StreamingManagerFactory(Control.Instance).Create(_assistant, "pp", "raw");
            // Each session runs in dingless mode with a new, unsignalled AutoResetEvent.
            var session = new WovSession(_assistant, _pid, _sessionId, eIntcSpeechMode.IntelSpeechModeDingless, manager, new AutoResetEvent(false));
            // AddWovSession must succeed, or the test fails before any host event is sent.
            Assert.Equal(eAudioErrorCodes.AUDIO_SUCCESS, _wov.WovSessionManager.AddWovSession(session));
        }
    }
}
