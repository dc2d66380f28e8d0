/*
 * Finds the second-stage preprocessing configuration file path, using the registry value when
 * present and otherwise a default chosen by channel count.
 */
using MiteRia.ControlModuleWrapper.WovControl;
using MiteRia.Controllers.RegistryControllers;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class PpDllController : IPpDllController
    {
        IIntelWovControl m_control;

        IAudioRegistryController m_registryController;
        IDefaultConfigurationsControl m_defaultConfigsControl = null;

        public PpDllController(IIntelWovControl _control, IAudioRegistryController _registryController)
        {
            m_control = _control;
            m_registryController = _registryController;
            m_defaultConfigsControl = new DefaultConfigurationsControl();
        }

        /// <summary>
        /// _isDefault is set to true only when the fallback is used; otherwise the caller's value
        /// is left unchanged.
        /// </summary>
        public string GetSecondStagePpDllConfigurationFilePath(int _channelsCount, ref bool _isDefault)
        {
            string configurationFilePath = m_registryController.GetSecondStagePpConfigurationFilePath();

            if (string.IsNullOrEmpty(configurationFilePath))
            {
                _isDefault = true;
                configurationFilePath = m_defaultConfigsControl.GetConfiguration(
                    ConfigType.PreProcessing, StageType.SecondStage, _channelsCount);
            }

            return configurationFilePath;
        }
    }
}
