/*
 * Creates an IOCTL control of the requested type, either Oed or Hpal.
 */
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.DataTypes;

namespace MiteRia.Controllers.IoctlControl
{
    public interface IIoctlControlFactory
    {
        IIntelIOCTLControl Create(IoctlControlType _type);
    }
}
