/*
 * Connects pre-processing configurations to a DLL loader. The constructor loads every DLL the
 * configurations control lists. GetPpDllClient then picks the configuration for an assistant and
 * channel count and wraps the loader's entry for its DllPath in a new PpDllClient on each call.
 */
using MiteRia.ControlModuleWrapper;
using MiteRia.Misc.AudioSnippet;
using MiteRia.MultiPa;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class MultiPpDllControllerV2 : IMultiPpDllControllerV2
    {

        private readonly IPpDllLoaderV2 m_ppDllLoader;

        private Configuration.IPpConfigurationsControl m_configurationsControl;

        public MultiPpDllControllerV2(
            Configuration.IPpConfigurationsControl _configurationsControl, 
            IPpDllLoaderV2 _ppDllLoader)
        {
            m_configurationsControl = _configurationsControl;
            m_ppDllLoader = _ppDllLoader;
            // Runs during construction so that wrappers exist before any client is requested.
            LoadPpDlls();
        }

        public Configuration.PpConfiguration GetPpConfiguration(PersonalAssistant _assistant, int _channelsCount)
        {
            return m_configurationsControl.GetConfiguration(_assistant, _channelsCount);
        }

        public IPpDllClient GetPpDllClient(PersonalAssistant _assistant, int _channelsCount)
        {
            var configuration = m_configurationsControl.GetConfiguration(_assistant, _channelsCount);
            if (configuration == null)
            {
                // No configuration for this assistant and channel count yields null rather than a
                // client.
                return null;
            }

            var wrapper = m_ppDllLoader.GetPpDllWrapper(configuration.DllPath);
            return new PpDllClient(_assistant.Acronym, wrapper, new DummyAudioSnippetWriterFactory(), null);
        }

        private void LoadPpDlls()
        {
            var dlls = m_configurationsControl.GetDlls();
            foreach (var dll in dlls)
            {
                m_ppDllLoader.LoadDll(dll);
            }
        }
    }
}
