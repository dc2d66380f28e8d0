/*
 * Driver view made up mostly of queries: Ks status, mic geometry, endpoint and device capability
 * checks, and the current IOCTL control; Set24bitSupport is its only setting.
 */
using MiteRia.DataTypes;
using MiteRia.ControlModuleWrapper.Ioctl;

namespace MiteRia.Core.Controllers.DriverControl
{
    public interface IDriverController
    {
        bool IsKsControlActive { get; }

        /// <summary>
        /// Fills the given KsStatus object; leaving out the device ID passes null.
        /// </summary>
        bool GetKsStatus(KsStatus _ksStatus, string _deviceId = null);

        bool GetMicArray(ref KSAUDIO_MIC_ARRAY_GEOMETRY_WRAPPER _micArrayGeometry);

        void Set24bitSupport(bool _support);

        void GetActiveEndpointId(ref string _endpointId);

        bool IsLpCapableDevice(string _deviceId);

        bool IsCaptureDevice(string _deviceId);

        string GetFirstLpCapableArrayEndpointId();

        IIntelIOCTLControl GetCurrentIoctlControl();
    }
}
