/*
 * Reads the paths of the meeting transcription modules from registry values through an injected
 * registry reader, with one getter for each value name in MtRegistryNodes.
 */
using MiteRia.Controllers.RegistryControllers;
using MiteRia.DataTypes;

namespace MiteRia.MeetingTranscription.Registry
{
    public class MtRegistryController : IMtRegistryController
    {
        IRegistryReader m_ioctlRegistryReader = null;

        public MtRegistryController(IRegistryReader _ioctlRegistryReader)
        {
            m_ioctlRegistryReader = _ioctlRegistryReader;
        }

        public string GetSidDllPath()
        {
            // All four getters make this same call and differ only in the value name;
            // MtModulesFactory treats an empty result for either SID path as SID being absent.
            return m_ioctlRegistryReader.GetRegistryKeyPathValue(MtRegistryNodes.SidDllPathName, "", "");
        }

        public string GetSidConfigPath()
        {
            return m_ioctlRegistryReader.GetRegistryKeyPathValue(MtRegistryNodes.SidConfigPathName, "", "");
        }

        public string GetTranscriptionDllPath()
        {
            return m_ioctlRegistryReader.GetRegistryKeyPathValue(MtRegistryNodes.TranscriptionDllPathName, "", "");
        }

        public string GetDiarizationDllPath()
        {
            return m_ioctlRegistryReader.GetRegistryKeyPathValue(MtRegistryNodes.DiarizationDllPathName, "", "");
        }
    }
}
