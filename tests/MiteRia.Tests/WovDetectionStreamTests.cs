using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MiteRia.Core;
using MiteRia.Core.Builders;
using MiteRia.MultiPa;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class WovDetectionStreamTests
    {
        private const string Assistant = "3f2504e0-4f89-11d3-9a0c-0305e82c3301";

        public WovDetectionStreamTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void DetectionSignalsTheClientAndItsStreamDeliversTheDevicesAudio()
        {
            // The process id names the capture stream in the stream calls.
            int pid = Process.GetCurrentProcess().Id;
            string audioFile = Path.GetTempFileName();
            // Byte i is i*7 wrapped to 8 bits, so the bytes vary and a misplaced or dropped chunk
            // fails the final comparison.
            byte[] audio = Enumerable.Range(0, 2400).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(audioFile, audio);
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.Equal("OK 0", TestEnvironment.Call($"AssistantSubscribe {Assistant} Echo 0x409"));
                Assert.Equal("OK 0", TestEnvironment.Call($"RegisterPdt {Assistant}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"CpCreateStreamV3 {Assistant} {pid} - - 1"));
                Assert.Equal("OK 0", TestEnvironment.Call($"CpStart {pid}"));
                // The trailing 3 is the channel count that the expected timings below are computed
                // with.
                Assert.StartsWith("OK", TestEnvironment.Call($"wov_detect {Assistant} {audioFile} 3", true));
                Assert.Equal("OK signalled", TestEnvironment.Call($"CpWaitEvent {pid} 5000"));
                // 2400 bytes of 3 channels in 32-bit containers are 200 frames: onset 0-50, key phrase 50-100.
                Assert.Equal("OK 0 0 50 0 50 100 0 3 0 0", TestEnvironment.Call($"CpEventQuery {pid}"));

                string first = TestEnvironment.Call($"CpGetBuffer {pid} 0 1000");
                // The audio after the detection streams in behind it; size 0 asks how much is there.
                for (int i = 0; i < 100 && TestEnvironment.Call($"CpGetBuffer {pid} 0 0") != "OK 0 1400 "; i++)
                {
                    System.Threading.Thread.Sleep(20);
                }
                string second = TestEnvironment.Call($"CpGetBuffer {pid} 0 2000");
                Assert.StartsWith("OK 0 1000 ", first);
                Assert.StartsWith("OK 0 1400 ", second);
                // Field 3 of each reply is its payload in lowercase hex, and the two payloads
                // joined must equal the whole file.
                Assert.Equal(BitConverter.ToString(audio).Replace("-", "").ToLowerInvariant(), first.Split(' ')[3] + second.Split(' ')[3]);

                Assert.Equal("OK 0", TestEnvironment.Call($"CpStop {pid} 1"));
                Assert.Equal("OK 0", TestEnvironment.Call($"CpDestroyStream {pid}"));
                // Once the stream is destroyed, reads answer status 10 with no data, and CpStart
                // answers 8.
                Assert.Equal("OK 10 0 ", TestEnvironment.Call($"CpGetBuffer {pid} 0 100"));
                Assert.Equal("OK 8", TestEnvironment.Call($"CpStart {pid}"));
            }
            finally
            {
                TestEnvironment.Call($"AssistantUnsubscribe {Assistant}");
                core.Dispose();
                File.Delete(audioFile);
            }
        }

        /// <summary>
        /// Until a call marked for one interface version comes, the newest version answers; the first
        /// marked call fixes it.
        /// </summary>
        [Fact]
        public void CapabilityQueriesAnswerWithTheDeviceAndTheFirstVersionMarkedCallFixesTheApi()
        {
            int pid = Process.GetCurrentProcess().Id;
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.Equal("OK 0 2 2", TestEnvironment.Call("CpApiVersionQuery"));
                Assert.Equal("OK 0 0 2 0..0 -180..180 80-8000 -20,0,0 20,0,0", TestEnvironment.Call($"CpMicArrayQuery {pid}"));
                Assert.Equal("OK 0 1", TestEnvironment.Call("CpFarfieldSupportQuery"));
                Assert.Equal("OK 0 2 1 16 32 0", TestEnvironment.Call("CpAudioFormatQuery"));
                Assert.Equal("OK 21 - 0 0 0 0 0 0 0", TestEnvironment.Call($"CpQuery {Assistant} {pid}"));
            }
            finally
            {
                core.Dispose();
            }

            // This fresh core answers CpQuery with status 0, then reports API version 1 4 instead
            // of 2 2, and its audio format query answers status 20.
            core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.Equal("OK 0 Intel 1 1 1 2 1 1 2", TestEnvironment.Call($"CpQuery {Assistant} {pid}"));
                Assert.Equal("OK 0 1 4", TestEnvironment.Call("CpApiVersionQuery"));
                Assert.Equal("OK 20 0 0 0 0 0", TestEnvironment.Call("CpAudioFormatQuery"));
            }
            finally
            {
                // Removes any subscription under PersonalAssistant.AutoSubscribeGuid before
                // disposing, because subscriptions persist across restarts and would otherwise
                // carry into later tests.
                TestEnvironment.Call($"AssistantUnsubscribe {PersonalAssistant.AutoSubscribeGuid}");
                core.Dispose();
            }
        }
    }
}
