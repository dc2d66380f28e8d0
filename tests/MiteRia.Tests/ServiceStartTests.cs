/*
 * Starts the service core and checks that its parts are up: the OED IOCTL control, file logging
 * with its log file in mutable storage, the endpoint manager, and an initialized RPC server that
 * rejects unknown calls. After Dispose, the endpoint manager is null and the RPC port refuses
 * connections.
 */
using System.IO;
using MiteRia.Core;
using MiteRia.Core.Builders;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class ServiceStartTests
    {
        public ServiceStartTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void StartBuildsTheCoreServesRpcAndDisposeStopsIt()
        {
            IServiceCore core = ServiceInitializer.Initialize(new LegacyServiceBuilder());
            try
            {
                Assert.NotNull(core.IoctlManager.GetIoctlControl(DataTypes.IoctlControlType.Oed));
                Assert.True(core.RegistryController.GetLoggingToFileEnabled());
                Assert.True(File.Exists(core.StorageController.MutableStorage.GetFileFullPath("MiteRia.log")));
                Assert.NotNull(core.EndpointManager);
                Assert.True(core.RpcServer.IsInitialized);
                Assert.StartsWith("ERR unknown call", TestEnvironment.Call("NoSuchCall 1"));
            }
            finally
            {
                core.Dispose();
            }

            Assert.Null(core.EndpointManager);
            // Connecting throws once the server has stopped listening.
            Assert.Throws<System.Net.Sockets.SocketException>(() => TestEnvironment.Call("NoSuchCall 1"));
        }
    }
}
