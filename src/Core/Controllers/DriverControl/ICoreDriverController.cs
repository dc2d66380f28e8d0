/*
 * Adds to IDriverController's queries the operations that change state: initializing Ks control,
 * activating and tracking devices, and the stream steps from loading the pipeline through
 * stopping.
 */
using MiteRia.DataTypes;

namespace MiteRia.Core.Controllers.DriverControl
{
    public interface ICoreDriverController : IDriverController
    {
        bool InitializeKsControl();
        bool ActivateDevice(string _deviceId);
        bool RemoveDevice(string _deviceId, out int _devicesLeft);
        void AddDevice(string _deviceId);

        void LoadKsPipeline(StreamConfiguration _streamConfiguration);

        void CreateKsStream();

        void StartKsStream();

        void RunKsStream();

        void StopKsStream();
    }
}
