/*
 * Safe handle type for a native detection config, giving its base a label and
 * WovDetectionConfigMethods.Dispose.
 */
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// The marshaler creates instances through this parameterless constructor.
    /// </summary>
    public class WovDetectionConfigSafeHandle : ControlModuleSafeHandle
    {
        /// <summary>
        /// Contructor
        /// </summary>
        public WovDetectionConfigSafeHandle() : base("Wov Detection Config", WovDetectionConfigMethods.Dispose)
        {
        }
    }
}
