/*
 * Drives a ServiceBuilder through its build steps in a fixed order and returns the core it
 * assembled. Registry and storage come before the file loggers, and features are built last, after
 * the RPC server.
 */
namespace MiteRia.Core
{
    using System;
    using MiteRia.Core.Builders;
    using MiteRia.Logger;

    public static class ServiceInitializer
    {
        public static IServiceCore Initialize(ServiceBuilder _builder)
        {
            try
            {
                _builder.BuildRegistryController();

                _builder.BuildStorageController();

                _builder.SetupFileLoggers();

                _builder.BuildEndpointActionScheduler();

                _builder.BuildEndpointDeviceManager();

                _builder.BuildNotificationClient();

                _builder.BuildDeviceEnumerator();

                _builder.BuildMicAccessVerifier();

                _builder.BuildRpcServer();

                _builder.BuildFeatures();

                return _builder.GetServiceCore();
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    $"Exception thrown, inner msg: {e}", ServiceLogComponentsMask.AudioService);
                // The failure is logged with its full text, then rethrown with its original stack
                // trace, so callers still see it.
                throw;
            }
        }
    }
}
