/*
 * Builds the native module wrappers for meeting transcription, each from a library path read
 * through the registry controller and logged before use. The diarization and ASR wrappers are
 * always constructed. The SID wrapper is built only when both its library path and its config path
 * are non-empty; otherwise null is returned and MtController runs without SID.
 */
using MiteRia.Asr;
using MiteRia.Diarization;
using MiteRia.Logger;
using MiteRia.MeetingTranscription.Registry;
using MiteRia.Sid;

namespace MiteRia.MeetingTranscription
{
    public class MtModulesFactory : IMtModulesFactory
    {
        IMtRegistryController m_registryController;

        public MtModulesFactory(IMtRegistryController _registryController)
        {
            m_registryController = _registryController;
        }

        public IDiarizationMethodsWrapper CreateDiarizationMethodsWrapper()
        {
            var diarizationModulePath = m_registryController.GetDiarizationDllPath();
            AudioServiceLogger.Instance.LogInfoMessage("Diarization module dll path: " + diarizationModulePath + ".", ServiceLogComponentsMask.AudioService);

            // The path is passed on as read, with no check for an empty value.
            return new DiarizationMethodsWrapper(new DiarizationMethods(diarizationModulePath));
        }

        public ISidMethodsWrapper CreateSidMethodsWrapper()
        {
            string sidModulePath = m_registryController.GetSidDllPath();
            string sidConfigPath = m_registryController.GetSidConfigPath();
            AudioServiceLogger.Instance.LogInfoMessage("Sid module dll path: " + sidModulePath + ", sid config path: " + sidConfigPath + ".", ServiceLogComponentsMask.AudioService);

            // An empty string for either path means SID is not configured; null makes MtController
            // skip SID registration and engine allocation.
            if (sidModulePath == "" || sidConfigPath == "")
            {
                return null; // Sid module is not mandatory.
            }

            return new SidMethodsWrapper(new SidMethods(sidModulePath), sidConfigPath);
        }

        public IAsrMethodsWrapper CreateAsrMethodsWrapper()
        {
            var transcriptionModulePath = m_registryController.GetTranscriptionDllPath();
            AudioServiceLogger.Instance.LogInfoMessage("Asr module dll path: " + transcriptionModulePath + ".", ServiceLogComponentsMask.AudioService);

            return new AsrMethodsWrapper(new AsrMethods(transcriptionModulePath));
        }
    }
}
