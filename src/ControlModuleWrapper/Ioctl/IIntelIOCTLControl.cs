using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.Ioctl
{
    /// <summary>
    /// Driver control calls return a driver error code where 0 means success. With _throwOnError
    /// set, a nonzero code throws instead of being returned.
    /// </summary>
    public partial interface IIntelIOCTLControl
    {
    }
}
