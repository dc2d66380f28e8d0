/*
 * Safe handle type for a native multichannel config, giving its base a label and
 * MultiChannelWovConfigMethods.Dispose.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// The marshaler creates instances through this parameterless constructor when a native call
    /// returns this type.
    /// </summary>
    public class MultiChannelWovConfigSafeHandle : ControlModuleSafeHandle
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MultiChannelWovConfigSafeHandle() : base("Multi Channel Wov Config", MultiChannelWovConfigMethods.Dispose)
        {
        }
    }
}
