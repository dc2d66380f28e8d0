/*
 * Binds the shared IOCTL control to a handle from IoctlMethods.CreateHpalInstance, tagged with the
 * Hpal type.
 */
namespace MiteRia.ControlModuleWrapper.Ioctl
{
    public class HpalIoctlControl : IntelIOCTLControl
    {
        public HpalIoctlControl() : base(IoctlMethods.CreateHpalInstance(), DataTypes.IoctlControlType.Hpal)
        {
        }
    }
}
