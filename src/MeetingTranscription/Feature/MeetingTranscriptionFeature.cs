/*
 * Real meeting-transcription feature: Initialize hands itself to the injected builder, which fills
 * the component properties, then registers the resulting RPC proxy with the native server. If
 * building or that registration throws, the error is logged and a DummyRpcMtProxy is registered in
 * its place, so those exceptions do not escape Initialize. Uninitialize disposes the components,
 * and Dispose runs it at most once.
 */
namespace MiteRia.MeetingTranscription.Feature
{
    using Logger;
    using System;
    using Core;
    using MeetingTranscription.Registry;
    using MiteRia.MeetingTranscription.RPC;
    using MiteRia.Feature;
    using MiteRia.Diarization;
    using MiteRia.Asr;
    using MiteRia.Sid;

    public class MeetingTranscriptionFeature : IMeetingTranscriptionFeature
    {
        private IMeetingTranscriptionFeatureBuilder m_featureBuilder = null;
        private bool m_disposed = false;

        public string Name { get; } = "MeetingTranscriptionFeature";
        public IMtRegistryController MtRegistryController { get; set; } = null;
        public IRpcMtProxy RpcProxy { get; set; } = null;
        public IMtModulesFactory ModulesFactory { get; set; } = null;
        public IMtController Controller { get; set; } = null;
        public IDiarizationMethodsWrapper DiarizationWrapper { get; set; } = null;
        public IAsrMethodsWrapper AsrWrapper { get; set; } = null;
        public ISidMethodsWrapper SidWrapper { get; set; } = null;
        public IMtComposer Composer { get; set; } = null;
        public IDiarizationCallbackProcessor AsrCallbackProcessor { get; set; } = null;
        public IDiarizationCallbackProcessor SidCallbackProcessor { get; set; } = null;

        public MeetingTranscriptionFeature(IMeetingTranscriptionFeatureBuilder _featureBuilder)
        {
            m_featureBuilder = _featureBuilder;
        }

        public void Initialize()
        {
            try
            {
                // Build can report failure by returning false, turned here into an exception, or
                // by throwing, so both paths reach the same fallback.
                if (!m_featureBuilder.Build(this))
                {
                    throw new Exception("Feature build failed.");
                }
                RpcProxy.Init();
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Failed to initialize {0}: {1}.", Name, e), ServiceLogComponentsMask.AudioService);
                // Components built before the failure stay assigned; only the proxy is replaced.
                RpcProxy = new DummyRpcMtProxy(new RpcServerMtWrapper());
                RpcProxy.Init();
            }
        }

        public void Uninitialize()
        {
            // The proxy is disposed first, ahead of the controller and wrappers that the real
            // proxy was built on.
            RpcProxy.Dispose();
            // If setup failed partway, some of these may still be null.
            Controller?.Dispose();
            Composer?.Dispose();
            AsrWrapper?.Dispose();
            DiarizationWrapper?.Dispose();

            if (SidWrapper != null) SidWrapper.Dispose();

            RpcProxy = null;
            Controller = null;
            Composer = null;
            AsrWrapper = null;
            DiarizationWrapper = null;
            // With the builder dropped, a later Initialize on this instance throws inside the try
            // and falls back to the dummy proxy.
            m_featureBuilder = null;
        }

        public Action<object> GetFunctionDelegate(Core.DataTypes.CoreEventType _eventType)
        {
            // No event type has a handler here; every call returns null.
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    Uninitialize();
                }
                m_disposed = true;
            }
        }
    }
}
