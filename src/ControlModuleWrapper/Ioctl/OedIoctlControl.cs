/*
 * Binds the shared IOCTL control to a handle from IoctlMethods.CreateLpalInstance, tagged with the
 * Oed type.
 */
namespace MiteRia.ControlModuleWrapper.Ioctl
{
    public class OedIoctlControl : IntelIOCTLControl
    {
        public OedIoctlControl() : base(IoctlMethods.CreateLpalInstance(), DataTypes.IoctlControlType.Oed)
        {
        }
    }
}
