using MiteRia.DataTypes;

namespace MiteRia.Controllers
{
    /// <summary>
    /// Object responsible for configuring module or feature. 
    /// </summary>
    public interface IStreamConfigurator
    {
        /// <summary>
        /// Configures feature or module.
        /// </summary>
        /// <param name="_deviceConfiguration">device status</param>
        void Configure(KsStatus _deviceConfiguration);
    }
}
