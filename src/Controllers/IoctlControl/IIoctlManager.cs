/*
 * Holds IOCTL controls by type plus a current one. Initialize sets them up and allows a dummy
 * control by default; SetCurrentIoctlControl selects what GetCurrentIoctlControl returns.
 */
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.IoctlControl
{
    public interface IIoctlManager
    {
        bool Initialize(bool _allowDummyIoctl = true);

        void SetCurrentIoctlControl(IoctlControlType _ioctlControlType);

        IIntelIOCTLControl GetCurrentIoctlControl();

        IIntelIOCTLControl GetIoctlControl(IoctlControlType _ioctlControlType);
    }
}
