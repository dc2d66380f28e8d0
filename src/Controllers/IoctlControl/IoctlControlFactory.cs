/*
 * Creates the ioctl control for a requested type. The Oed type is retried up to 20 times, sleeping
 * 50 ms after each constructor exception, so a constructor that keeps failing costs about a second
 * of sleep before null is returned. Hpal is built once and its exceptions propagate, and any other
 * value throws ArgumentException.
 */
using System;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.DataTypes;
using MiteRia.Logger;
using System.Threading;

namespace MiteRia.Controllers.IoctlControl
{
    public class IoctlControlFactory : IIoctlControlFactory
    {
        public IIntelIOCTLControl Create(IoctlControlType _type)
        {
            IIntelIOCTLControl ioctlControl = null;
            switch (_type)
            {
                case IoctlControlType.Oed:
                    for (int i = 0; i < 20; ++i)
                    {
                        try
                        {
                            ioctlControl = new OedIoctlControl();
                        }
                        catch (Exception e)
                        {
                            AudioServiceLogger.Instance.LogVerboseMessage(
                                string.Format("Failed to create {0} ioctl control.\n{1}", _type, e),
                                ServiceLogComponentsMask.AudioService);
                            Thread.Sleep(50);
                            continue;
                        }
                        // Reached only when construction succeeded, ending the retry loop with the
                        // new control.
                        break;
                    }

                    break;

                case IoctlControlType.Hpal:
                    ioctlControl = new HpalIoctlControl();
                    break;

                default:
                    throw new ArgumentException(string.Format("Ioctl control of type: {0} not supported.", _type));
            }

            return ioctlControl;
        }
    }
}
