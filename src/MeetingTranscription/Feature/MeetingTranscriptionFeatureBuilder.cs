/*
 * Assembles a meeting-transcription feature by assigning its components one after another onto the
 * feature passed in. The order is a dependency chain: the registry controller feeds the modules
 * factory, the factory creates the diarization, ASR and SID wrappers, the callback processors take
 * those wrappers and the composer, the controller takes all of them, and the RPC proxy takes the
 * controller. Each step reads properties set by earlier steps, so moving a step ahead of what it
 * reads passes null into the constructor it calls.
 */
namespace MiteRia.MeetingTranscription.Feature
{
    using Core;
    using MeetingTranscription.Registry;
    using RPC;

    public class MeetingTranscriptionFeatureBuilder : IMeetingTranscriptionFeatureBuilder
    {
        /// <summary>
        /// Used only to reach the registry reader that the registry controller is built on.
        /// </summary>
        private IServiceCore m_serviceCore = null;

        public MeetingTranscriptionFeatureBuilder(IServiceCore _serviceCore)
        {
            m_serviceCore = _serviceCore;
        }

        /// <summary>
        /// Returns true whenever it returns at all; a failing step surfaces as an exception, which
        /// MeetingTranscriptionFeature.Initialize catches.
        /// </summary>
        public bool Build(IMeetingTranscriptionFeature _mtFeature)
        {
            BuildMtRegistryControl(_mtFeature);
            BuildModulesFactory(_mtFeature);
            BuildDiarizationWrapper(_mtFeature);
            BuildAsrWrapper(_mtFeature);
            BuildSidWrapper(_mtFeature);
            BuildSidCallbackProcessor(_mtFeature);
            BuildMtComposer(_mtFeature);
            BuildAsrCallbackProcessor(_mtFeature);
            // Runs after BuildMtComposer, so the SID processor assigned here is given the
            // composer, and this is the instance BuildMtController passes on.
            BuildSidCallbackProcessor(_mtFeature);
            BuildMtController(_mtFeature);
            BuildRpcMtProxy(_mtFeature);

            return true;
        }

        private void BuildMtRegistryControl(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.MtRegistryController = new MtRegistryController(m_serviceCore.RegistryController.IoctlRegistryReader);
        }

        private void BuildModulesFactory(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.ModulesFactory = new MtModulesFactory(_mtFeature.MtRegistryController);
        }

        private void BuildDiarizationWrapper(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.DiarizationWrapper = _mtFeature.ModulesFactory.CreateDiarizationMethodsWrapper();
        }

        private void BuildAsrWrapper(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.AsrWrapper = _mtFeature.ModulesFactory.CreateAsrMethodsWrapper();
        }

        private void BuildSidWrapper(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.SidWrapper = _mtFeature.ModulesFactory.CreateSidMethodsWrapper();
        }

        private void BuildMtComposer(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.Composer = new MtComposer();
        }
        
        private void BuildAsrCallbackProcessor(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.AsrCallbackProcessor = new AsrDiarizationCallbackProcessor(_mtFeature.AsrWrapper);
        }

        private void BuildSidCallbackProcessor(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.SidCallbackProcessor = new SidDiarizationCallbackProcessor(_mtFeature.SidWrapper, _mtFeature.Composer);
        }

        private void BuildMtController(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.Controller = new MtController(
                _mtFeature.DiarizationWrapper,
                _mtFeature.AsrWrapper,
                _mtFeature.Composer,
                _mtFeature.AsrCallbackProcessor,
                _mtFeature.SidWrapper,
                _mtFeature.SidCallbackProcessor);
        }

        private void BuildRpcMtProxy(IMeetingTranscriptionFeature _mtFeature)
        {
            _mtFeature.RpcProxy = new RpcMtProxy(_mtFeature.Controller, new RpcServerMtWrapper());
        }
    }
}
