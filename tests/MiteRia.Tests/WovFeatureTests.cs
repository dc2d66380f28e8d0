/*
 * Checks the multi-assistant wake-on-voice feature through RPC. It covers capability and version
 * queries; subscribing, then registering phrase, user and speaker models; parameter round trips;
 * and teardown in reverse order. A second test shows that a subscription and its language survive
 * a dispose and a fresh core.
 */
using System;
using System.IO;
using System.Linq;
using MiteRia.Core;
using MiteRia.Core.Builders;
using MiteRia.Feature.Wov;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class WovFeatureTests
    {
        /// <summary>
        /// This GUID differs from the one the detection stream tests use, so the two files'
        /// subscriptions stay apart.
        /// </summary>
        private const string Assistant = "6f1d2a3b-1111-4222-8333-944455556666";

        public WovFeatureTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void AssistantSubscribesRegistersModelsAndSetsParametersThroughRpc()
        {
            string udtModel = Path.GetTempFileName();
            string svModel = Path.GetTempFileName();
            File.WriteAllText(udtModel, "user phrase");
            File.WriteAllText(svModel, "speaker");
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.True(core.Features.OfType<WovFeature>().Single().IsInitialized);
                Assert.Equal("OK 0 1 3", TestEnvironment.Call("GetMultiPaApiVersion"));
                Assert.Equal("OK 0 2 0x407 0x409", TestEnvironment.Call("QueryCapabilities Echo"));
                // Registering a phrase before the assistant subscribes is refused with status 2.
                Assert.Equal("OK 2", TestEnvironment.Call($"RegisterPdt {Assistant}"));

                Assert.Equal("OK 0", TestEnvironment.Call($"AssistantSubscribe {Assistant} Echo 0x409"));
                Assert.Equal("OK 0", TestEnvironment.Call($"RegisterPdt {Assistant}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"RegisterUdt {Assistant} 7 {udtModel}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"AddSv {Assistant} 7 1 {svModel}"));
                // RegisterUdt copies the model file into mutable storage under UserModels, then
                // the assistant id, then udt_<id>.tmp (here udt_7.tmp).
                string storedUdt = core.StorageController.MutableStorage.GetFileFullPath(Path.Combine("UserModels", Assistant, "udt_7.tmp"));
                Assert.Equal("user phrase", File.ReadAllText(storedUdt));
                // The current language follows the subscription's 0x409, and the second value
                // reads 1.
                Assert.Equal("OK 0 0x409 1", TestEnvironment.Call("QueryCurrentLanguage"));

                // Parameters go in and come back as hex bytes; a Get asking for 4 bytes returns
                // the size followed by the same bytes that were set.
                Assert.Equal("OK 0", TestEnvironment.Call($"SetMultiPaParameter {Assistant} 1 b80b0000"));
                Assert.Equal("OK 0 4 b80b0000", TestEnvironment.Call($"GetMultiPaParameter {Assistant} 1 4"));
                Assert.Equal("OK 0", TestEnvironment.Call($"SetMultiPaParameter {Assistant} 2 01000000"));
                Assert.Equal("OK 0 4 01000000", TestEnvironment.Call($"GetMultiPaParameter {Assistant} 2 4"));

                Assert.Equal("OK 0", TestEnvironment.Call($"RemoveSv {Assistant} 7 1"));
                Assert.Equal("OK 0", TestEnvironment.Call($"UnregisterUdt {Assistant} 7"));
                // Unregistering the user model deletes its stored copy.
                Assert.False(File.Exists(storedUdt));
                Assert.Equal("OK 0", TestEnvironment.Call($"UnregisterPdt {Assistant}"));
                Assert.Equal("OK 0", TestEnvironment.Call($"AssistantUnsubscribe {Assistant}"));
                // With no subscription left, the language reads 0x0 and the count reads 0.
                Assert.Equal("OK 0 0x0 0", TestEnvironment.Call("QueryCurrentLanguage"));
            }
            finally
            {
                core.Dispose();
                File.Delete(udtModel);
                File.Delete(svModel);
            }
        }

        [Fact]
        public void SubscribedAssistantIsBackAfterRestart()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.Equal("OK 0", TestEnvironment.Call($"AssistantSubscribe {Assistant} Echo 0x407"));
                Assert.Equal("OK 0", TestEnvironment.Call($"RegisterPdt {Assistant}"));
            }
            finally
            {
                core.Dispose();
            }

            core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                // The fresh core already knows the subscribed language, and subscribing again
                // answers 3 because the assistant is still subscribed.
                Assert.Equal("OK 0 0x407 1", TestEnvironment.Call("QueryCurrentLanguage"));
                Assert.Equal("OK 3", TestEnvironment.Call($"AssistantSubscribe {Assistant} Echo 0x407"));
                // Unsubscribes so that the persisted subscription does not reach later tests.
                TestEnvironment.Call($"AssistantUnsubscribe {Assistant}");
            }
            finally
            {
                core.Dispose();
            }
        }
    }
}
