/*
 * Feature whose only live part is a DummyRpcMtProxy registered with the RPC server; every
 * component property stays null. Registration happens in the constructor, so Initialize has
 * nothing to do, and Uninitialize or Dispose unregisters by disposing the proxy.
 */
namespace MiteRia.MeetingTranscription.Feature
{
    using System;
    using Logger;
    using RPC;
    using Core;
    using MeetingTranscription.Registry;
    using MiteRia.Diarization;
    using MiteRia.Asr;
    using MiteRia.Sid;

    public class DummyMeetingTranscriptionFeature : IMeetingTranscriptionFeature
    {
        private bool m_disposed = false;

        public string Name { get; } = "DummyMeetingTranscriptionFeature";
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

        public DummyMeetingTranscriptionFeature()
        {
            // A failure here is logged and swallowed: if construction itself threw, RpcProxy stays
            // null, and if Init threw, it holds a proxy that may be only partly registered.
            try
            {
                RpcProxy = new DummyRpcMtProxy(new RpcServerMtWrapper());
                RpcProxy.Init();
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage(string.Format("Failed to create {0}: {1}.", Name, e), ServiceLogComponentsMask.AudioService);
            }
        }

        public Action<object> GetFunctionDelegate(Core.DataTypes.CoreEventType _eventType)
        {
            throw new NotImplementedException();
        }

        public void Initialize()
        {
        }

        public void Uninitialize()
        {
            // The null-conditional call covers a constructor that failed before RpcProxy was
            // assigned, and a repeated call after RpcProxy has been cleared.
            RpcProxy?.Dispose();
            RpcProxy = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    Uninitialize();
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
